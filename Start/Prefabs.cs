// The game's data for scene "Base", in its plainest working form: building prefabs and the starting base (blank art).
using UnityEngine;

public static class Prefabs
{
    public static GameObject[] Buildings;
    public static NPCBaseManager.BaseData[] NPCBases;
    public static CardInfo[] Cards;
    public static GameObject ToggleIconNormal, ToggleIconEditMode;

    // Made once per process: prefabs are assets and outlive scene loads.
    public static void Register()
    {
        if (Buildings != null)
            return;
        Buildings = new[]
        {
            Building("CommandCenter", 4, 4),
            Building("WoodStorage1", 2, 2),
            Building("TowerGun1", 2, 2),
            Building("HouseTech1", 3, 3),
        };
        Buildings[2].GetComponent<BuildingInfo>().bIsTower = true;
        Cards = new[]
        {
            BuildingCard("CardStructGun1", Buildings[2], CardInfo.eCardCategory.C_DEFENSE),
            BuildingCard("CardStructHouseTech1", Buildings[3], CardInfo.eCardCategory.C_STRUCTURE),
        };
        ToggleIconNormal = Icon("ToggleIconNormal");
        ToggleIconEditMode = Icon("ToggleIconEditMode");
        // The campaign: six bases on the same layout, each looting into its own stat (NPCLootTickets00, 01, ...).
        NPCBases = new NPCBaseManager.BaseData[6];
        for (int i = 0; i < NPCBases.Length; i++)
            NPCBases[i] = NPCBase("NPCBase" + i, Layout(true), GameStat.EStats.NPCLootTickets00 + i);
    }

    // A world-following UI icon that is also a button.
    static GameObject Icon(string name)
    {
        GameObject go = Engine.NewPrefab(name);
        go.AddComponent<UISprite>();
        go.AddComponent<UIFollowTarget>();
        go.AddComponent<UIButtonMessage>();
        go.AddComponent<BoxCollider>();
        return go;
    }

    public static GameObject Building(string name, int width, int height)
    {
        GameObject go = Engine.NewPrefab(name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<BuildingInfo>().DisplayName = name;
        BuildingPlacement placement = go.AddComponent<BuildingPlacement>();
        placement.Width = width;
        placement.Height = height;
        placement.CanRotate = true;
        GameObject mesh = new GameObject("PlacementMesh");
        mesh.transform.parent = go.transform;
        mesh.AddComponent<MeshRenderer>();
        placement.PlacementMeshObject = mesh;
        BuildingData data = go.GetComponent<BuildingData>();
        data.DataInfo = new[] { new BuildingData.UpgradeData() };
        Inspector.Defaults(go);
        Resources.Register(name, go);
        return go;
    }

    // A card that places a building; registered as a Resource under its name, where CardLibrary finds the cards.
    static CardInfo BuildingCard(string name, GameObject building, CardInfo.eCardCategory category)
    {
        GameObject go = Engine.NewPrefab(name);
        CardInfo info = go.AddComponent<CardInfo>();
        info.CardNameLocKey = name;
        info.CardImageName = name;
        info.CardCategory = category;
        go.AddComponent<CardSpawnBuilding>().SpawnPrefab = building;
        building.GetComponent<BuildingInfo>().CreatedByCardInfo = go;
        Inspector.Defaults(go);
        Resources.Register(name, go);
        return info;
    }

    // A campaign base to attack: its layout is a save in the same format as the player's.
    static NPCBaseManager.BaseData NPCBase(string name, string layout, GameStat.EStats lootStat)
    {
        TextAsset file = new TextAsset(layout);
        file.name = name;
        return new NPCBaseManager.BaseData { BaseFile = file, BaseName = name, Portrait = new Texture2D(1, 1), BaseLootStatWood = lootStat };
    }

    // The new player's base, in the save's own format: the managers' empty state, a two-tile attackers' path (the middle row
    // of Scene.Battle's tiles, from the edge to the base, in ApproachTileManager.EncodeTiles' encoding) and a few
    // buildings on the main grid; around the command center, in the camera's view, its ticket generator, card vault, tech lab
    // and super unit home with its super unit, and in its hand building, unit, ticket, bullseye and speed-up cards.
    public static string StartingBase { get { return Layout(false); } }

    // That layout; a campaign's also has lost-and-found tickets in its storage and a ticket card to loot in its command center,
    // and has neither the new player's further buildings nor its cards.
    static string Layout(bool campaign)
    {
        string stats = "";
        foreach (string stat in System.Enum.GetNames(typeof(GameStat.EStats)))
            stats += (stats.Length > 0 ? ", " : "") + "\"" + stat + "\": { \"amount\": 0 }";
        return @"{ ""Data"": { ""Player"": {
    ""CurrencyComponents"": [ { ""Amount"": 0 }, { ""Amount"": 1000 } ],
    ""TileManagers"": [ { ""EncodedTiles"": ""0A20"" } ],
    ""Transactions"": { ""NONE"": [], ""IOS"": [], ""ANDROID"": [], ""UBER"": [], ""missed"": 0, ""UberTimes"": [], ""PurchaseList"": [] },
    ""StatManager"": { " + stats + @" },
    ""QuestManager"": { ""SentChat"": { ""C"": 0 }, ""BuildTower"": { ""C"": 0 } },
    ""CardInventory"": { ""CardStructGun1"": 1, " + (campaign ? "" : @"""CardTechSoldier1"": 3, ""CardGrantTickets1"": 3, ""CardOpenBullseye1"": 1, ""CardUpgradeAccel1"": 1, ""CardUpgradeStructure1"": 1, ") + @"""newCards"": [], ""examinedCards"": [], ""ExtraCards"": 0 },
    ""IncomingGiftManager"": { ""IncomingGiftsSaved"": [] },
    ""OutgoingGiftManager"": { ""PendingGiftsSaved"": [] },
    ""TradePublishManager"": { ""PublishedTradeData"": [] },
    ""TradeBrowsingManager"": { ""InProgressTrades"": [] },
    ""TutorialManager"": { ""CurrentStepIndex"": 26, ""FirstTimeSeen"": [], ""FacebookCapsGiven"": false },
    ""ExperienceManager"": { ""x"": 0 },
    ""ShieldManager"": { ""cooldownKeys"": [], ""cooldownValues"": [] },
    ""AvatarManager"": { ""UnlockedAvatars"": [], ""CurrentAvatar"": ""NPCBase0_image"", ""CurrentAvatarQuote"": ""NPCBase0_quote"" },
    ""ChallengeManager"": { ""Data"": [], ""StarterOverrides"": [] },
    ""LeaderboardDivisionMgr"": { ""div"": 9999999 },
    ""Defense"": { ""Completed"": [] },
    ""NPCBaseManager"": { ""NPCBase0"": { ""lb"": [] } },
    ""BuildingPrefabs"": [ ""CommandCenter"", ""WoodStorage1"", ""TowerGun1"", ""HouseTech1""" + (campaign ? "" : @", ""TicketGenerator1"", ""CardVault1"", ""TechLab1"", ""SuperTechBot1Home""") + @" ],
    ""BuildingInstances"": [
        { ""BuildingInfo"": " + Built(0, 0) + @", " + (campaign ? @"""BuildingLoot"": { ""Cards"": [ ""CardGrantTickets1"" ], ""I"": 0 }, " : "") + @"""BuildingPlacement"": { ""GridX"": 18, ""GridZ"": 18, ""rotations"": 0, ""GridName"": ""BuildGridMain"", ""TaskRefId"": 2 } },
        { ""BuildingInfo"": " + Built(-70, -10) + @", " + (campaign ? @"""CurrencyStorage_WOOD"": { ""SinglePlayerTickets"": 100 }, " : "") + @"""BuildingPlacement"": { ""GridX"": 12, ""GridZ"": 18, ""rotations"": 0, ""GridName"": ""BuildGridMain"", ""TaskRefId"": 3 } },
        { ""BuildingInfo"": " + Built(50, 50) + @", ""BuildingPlacement"": { ""GridX"": 24, ""GridZ"": 24, ""rotations"": 0, ""GridName"": ""BuildGridMain"", ""TaskRefId"": 4 } },
        { ""BuildingInfo"": " + Built(-65, 55) + @", ""BuildingPlacement"": { ""GridX"": 12, ""GridZ"": 24, ""rotations"": 1, ""GridName"": ""BuildGridMain"", ""TaskRefId"": 5 } }" + (campaign ? "" : @",
        { ""BuildingInfo"": " + Built(-40, -10) + @", ""BuildingPlacement"": { ""GridX"": 15, ""GridZ"": 18, ""rotations"": 0, ""GridName"": ""BuildGridMain"", ""TaskRefId"": 7 } },
        { ""BuildingInfo"": " + Built(-40, 50) + @", ""BuildingPlacement"": { ""GridX"": 15, ""GridZ"": 24, ""rotations"": 0, ""GridName"": ""BuildGridMain"", ""TaskRefId"": 8 } },
        { ""BuildingInfo"": " + Built(20, 50) + @", ""BuildingPlacement"": { ""GridX"": 21, ""GridZ"": 24, ""rotations"": 0, ""GridName"": ""BuildGridMain"", ""TaskRefId"": 9 } },
        { ""BuildingInfo"": " + Built(50, 20) + @", ""BuildingPlacement"": { ""GridX"": 24, ""GridZ"": 21, ""rotations"": 0, ""GridName"": ""BuildGridMain"", ""TaskRefId"": 10 }, ""BuildingSuperUnitManager"": { ""UnitId"": 1 } }") + @"
    ],
    ""BotGen"": { ""TaskRefId"": 12 }, ""RemovablePrefabs"": [], ""RemovableInstances"": [],
    ""BadMonkeyManager"": { ""TaskRefId"": 1, ""num"": 0 },
    ""ArmyManager"": { ""SuperUnits"": [" + (campaign ? "" : @" { ""UnitName"": """", ""CardOrigin"": ""CardGrantSuperTechBot1"", ""TaskRefId"": 11, ""TotalExperience"": 0, ""UnitId"": 1 } ") + @"] },
    ""DailyRewardManager"": { ""TaskRefId"": 6 },
    ""TaskManager"": { ""TaskList"": [], ""SuspendedTasks"": [] },
    ""ThemeManager"": { ""CurrentTheme"": ""THEME_GRASSLAND"", ""OwnedThemes"": [ ""THEME_GRASSLAND"" ] },
    ""MedalManager"": { ""medals"": 0 },
    ""SavedDefenseData"": { ""DefenseData"": [], ""RecentAttackIds"": [] }
} } }";
    }

    // A built building standing on its grid cells (the centre of its cells on the main grid: 40 cells of 10 units from -200).
    static string Built(int x, int z)
    {
        return @"{ ""bIsBuilt"": true, ""bHealthDepleted"": false, ""position"": { ""px"": " + x + @", ""py"": 0, ""pz"": " + z + @", ""rx"": 0, ""ry"": 0, ""rz"": 0, ""rw"": 1 } }";
    }
}
