// Scene "Base", battle area: the attackers' approach tiles with their spawner and path nodes, units that walk, detect and fire, buildings that can fall and be looted (blank art).
using System.Collections.Generic;
using UnityEngine;

public static partial class BaseScene
{
    // The approach strip west of the base (the main grid, x and z -200..200): two columns of 40-unit tiles
    // (x -230 beside the base, x -270 outside; they block no grid cell), rows z 40, 0, -40.
    static readonly Vector3[] btTilePositions =
    {
        new Vector3(-230f, 0f, 40f), new Vector3(-230f, 0f, 0f), new Vector3(-230f, 0f, -40f),
        new Vector3(-270f, 0f, 40f), new Vector3(-270f, 0f, 0f), new Vector3(-270f, 0f, -40f),
    };

    static partial void Battle()
    {
        if (btSpawner == null)
            BtPrefabs();
        PlayerManager pm = PlayerObject.GetComponent<PlayerManager>();

        // The base the tiles lead to (the main grid's area), and the minimap toggle, which ApproachTile also counts as the base.
        GameObject baseArea = Root("PlaceableGridBase");
        BoxCollider baseBox = baseArea.AddComponent<BoxCollider>();
        baseBox.size = new Vector3(400f, 1f, 400f);
        baseBox.isTrigger = true;
        GameObject toggle = roots.Find(r => r.name == "ConstructionToggle");
        if (toggle.GetComponent<Collider>() == null)
            toggle.AddComponent<BoxCollider>();

        ApproachTileManager tiles = Root("ApproachTiles").AddComponent<ApproachTileManager>();
        tiles.SpawnerPrefab = btSpawner;
        tiles.PathNodePrefab = btPathNode;
        Child(tiles.gameObject, "Navigation");
        for (int i = 0; i < btTilePositions.Length; i++)
            BtTile(tiles.gameObject, "Tile" + i, btTilePositions[i]);
        pm.tileManagers = new[] { tiles };

        // Each theme dresses the tiles: one setting per tile type (blank meshes).
        ThemeManager themes = roots.Find(r => r.name == "ThemeManager").GetComponent<ThemeManager>();
        themes.TileManagers = new[] { tiles.gameObject };
        foreach (ThemeManager.ThemeEnvironment theme in themes.Themes)
        {
            theme.TileSettings = new ApproachTileManager.TileSetting[(int)ApproachTileManager.TileTypes.MAX];
            for (int i = 0; i < theme.TileSettings.Length; i++)
            {
                ApproachTileManager.TileSetting.TileOption option = new ApproachTileManager.TileSetting.TileOption { mesh = new Mesh(), materials = new Material[0] };
                theme.TileSettings[i] = new ApproachTileManager.TileSetting { Options = new[] { option } };
            }
        }

        // Loot thresholds for the defender's shields: what is left of the lootable tickets.
        AttackingArmyManager army = roots.Find(r => r.name == "AttackingPlayer").GetComponent<AttackingArmyManager>();
        army.ShieldValues = new[]
        {
            new AttackingArmyManager.ShieldValue { percentActivation = 0.9, hours = 1 },
            new AttackingArmyManager.ShieldValue { percentActivation = 0.5, hours = 4 },
            new AttackingArmyManager.ShieldValue { percentActivation = 0.2, hours = 12 },
        };
    }

    // A path tile: a flat 40-unit collider (its size is the neighbour distance), a grid blocker while it is a path,
    // the flipping mesh and its cue.
    static void BtTile(GameObject parent, string name, Vector3 position)
    {
        GameObject go = Child(parent, name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = new Vector3(40f, 0.1f, 40f);
        go.AddComponent<BuildGridBlocker>().enabled = false;
        go.AddComponent<AudioSource>();
        go.AddComponent<AudioCue>();
        GameObject mesh = Child(go, "Mesh");
        mesh.AddComponent<MeshFilter>();
        mesh.AddComponent<MeshRenderer>();
        mesh.AddComponent<Animation>();
        go.AddComponent<ApproachTile>();
    }

    static GameObject btSpawner, btPathNode, btHealthBar, btDeckCard;

    // Made once per process, as the prefabs are.
    static void BtPrefabs()
    {
        // A path node: the trigger a walking unit touches to go on to the next one.
        btPathNode = Engine.NewPrefab("PathNode");
        BoxCollider node = btPathNode.AddComponent<BoxCollider>();
        node.size = new Vector3(10f, 10f, 10f);
        node.isTrigger = true;

        // A played unit card waiting in the spawner's deck: its name.
        btDeckCard = Engine.NewPrefab("SpawnDeckCard");
        btDeckCard.AddComponent<CardUIPartsReference>().CardName = Label(btDeckCard, "CardName");

        btHealthBar = Engine.NewPrefab("HealthBar");
        btHealthBar.AddComponent<UISlider>();
        btHealthBar.AddComponent<UIFollowTarget>();
        Label(btHealthBar, "Level");

        // Every unit a card spawns can walk the path, find buildings, fire and be hit.
        List<GameObject> units = new List<GameObject>();
        foreach (GameObject card in (GameObject[])Resources.LoadAll("", typeof(GameObject)))
        {
            CardSpawnUnit spawn = card.GetComponent<CardSpawnUnit>();
            if (spawn == null || spawn.SpawnPrefab == null)
                continue;
            // Its face in the spawner's deck.
            if (spawn.Info.SpawnDeckUIPrefab == null)
                spawn.Info.SpawnDeckUIPrefab = btDeckCard;
            if (!units.Contains(spawn.SpawnPrefab))
            {
                units.Add(spawn.SpawnPrefab);
                BtUnit(spawn.SpawnPrefab);
            }
        }

        // The spawner stands on the path's last tile; units come out a unit above the ground.
        btSpawner = Engine.NewPrefab("Spawner");
        GameObject point = Child(btSpawner, "GroundSpawner");
        point.transform.localPosition = new Vector3(0f, 1f, 0f);
        point.tag = "EnemySpawnPoint";
        BoxCollider area = point.AddComponent<BoxCollider>();
        area.size = new Vector3(10f, 2f, 10f);
        area.isTrigger = true;
        point.AddComponent<MeshRenderer>();
        AttackerSpawnPoint spawner = point.AddComponent<AttackerSpawnPoint>();
        spawner.ThingsToSpawn = units.ToArray();
        spawner.SpawnDeck = Child(point, "SpawnDeck");
        spawner.SpawnTarget = Child(point, "SpawnTarget");
        spawner.cardShield = Child(point, "CardShield");
        Inspector.Defaults(btSpawner);

        // Buildings: tagged for the attackers' AI, a health bar when hit, experience when they fall;
        // the command center can hold cards to loot, the ticket storage tickets.
        foreach (GameObject b in PlayerObject.GetComponent<PlayerManager>().AllSaveableBuildingPrefabs)
        {
            if (b.GetComponent<Attackable>() == null)
                continue;
            b.tag = "Building";
            b.GetComponent<Attackable>().HealthBarPrefab = btHealthBar;
            BuildingInfo info = b.GetComponent<BuildingInfo>();
            if (info.DestroyedXp == null || info.DestroyedXp.Length == 0)
                info.DestroyedXp = new[] { 10, 20, 30 };
        }
        Prefabs.Buildings[0].AddComponent<BuildingLoot>().SpecificCards = new List<CardInfo>();
        CurrencyStorage storage = Prefabs.Buildings[1].AddComponent<CurrencyStorage>();
        storage.CurrencyType = GameCurrencyComponent.CurrencyTypes.WOOD;
        storage.Amount = new[] { 1000, 2000, 3000 };
    }

    // A unit: a body pushed by its rigidbody, the path follower with its movers, the building AI once the path ends,
    // a detection sphere, an instant-hit gun and health.
    static void BtUnit(GameObject unit)
    {
        Rigidbody body = unit.AddComponent<Rigidbody>();
        body.useGravity = false;
        unit.AddComponent<SphereCollider>();
        UnitAttackable health = unit.AddComponent<UnitAttackable>();
        health.MaxHealthAtLevel = new[] { 100f, 150f, 200f };
        health.HealthBarPrefab = btHealthBar;
        // Killed in a defence, it drops a ticket to tap.
        health.TicketRewardPrefab = (GameObject)Resources.Load("TicketDrop");
        health.KillTickets = new[] { 10, 15, 20 };
        unit.GetComponent<UnitInfo>().PrimaryWeapon = BtGun(unit, 0.5f, 30);
        BuildingAttackerAI ai = unit.AddComponent<BuildingAttackerAI>();
        ai.AttackableTags = new[] { "Building" };
        ai.ControlledObject = unit;
        ai.enabled = false;
        MoveDirectlyToPos toNode = unit.AddComponent<MoveDirectlyToPos>();
        toNode.speed = 20;
        toNode.turnSpeed = 10;
        toNode.enabled = false;
        MoveDirectlyToTarget toTarget = unit.AddComponent<MoveDirectlyToTarget>();
        toTarget.speed = 20;
        toTarget.turnSpeed = 10;
        toTarget.enabled = false;
        PathFollowerAI path = unit.AddComponent<PathFollowerAI>();
        path.ControlledObject = unit;
        path.AIToEnableOnFinish = ai;
        Inspector.Defaults(unit);
    }

    // An instant-hit gun (100 damage a shot at level 0, a shot each delay seconds) firing at what its owner's detection
    // sphere (range) finds: a unit's, a tower's.
    static WeaponInstantHit BtGun(GameObject owner, float delay, int range)
    {
        WeaponInstantHit gun = owner.AddComponent<WeaponInstantHit>();
        gun.DamageLevels = new[] { 100f, 150f, 200f };
        gun.AttackDelayLevels = new[] { delay, delay, delay };
        gun.ValidTargetLayers = -1;
        GameObject detection = Child(owner, "Detection");
        detection.AddComponent<SphereCollider>().isTrigger = true;
        EnemyDetection detect = detection.AddComponent<EnemyDetection>();
        detect.RangeLevels = new[] { range, range, range };
        detect.InnerRangeLevels = new[] { 0, 0, 0 };
        detect.DetectingUnit = owner;
        return gun;
    }
}
