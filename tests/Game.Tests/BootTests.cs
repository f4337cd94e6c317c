/*
 * Checks a first start and a restart of the game. Each test gives Servers.Fresh its own name,
 * calls Servers.NewProcess, empties the ticket_live preference and boots. The first test checks
 * the login, the eight starting buildings in order, the free grid cells, the card limit, the super
 * unit and the 1000 starting caps. The second gives a card, saves, then calls Engine.Reset,
 * NewProcess and Boot again, and expects the same account id, the card and all eight buildings
 * back.
 */
using UnityEngine;
using Xunit;

public class BootTests
{
    /// <summary>
    /// Gives the number of finished saves so far, counted from log lines while holding the log's
    /// lock. Tests read it before a save and then wait for it to grow.
    /// </summary>
    static int Saves()
    {
        lock (Servers.Log)
            return Servers.Log.FindAll(l => l.StartsWith("Save complete")).Count;
    }

    [Fact]
    public void BootLogsInAndShowsTheStartingBaseOnTheGrid()
    {
        Servers.Fresh("boot");
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        PlayerManager pm = Servers.Boot();

        Assert.True(UberNet.IsLoggedIn);
        Assert.Equal(new[] { "CommandCenter(Clone)", "WoodStorage1(Clone)", "TowerGun1(Clone)", "HouseTech1(Clone)",
            "TicketGenerator1(Clone)", "CardVault1(Clone)", "TechLab1(Clone)", "SuperTechBot1Home(Clone)" },
            pm.Buildings.ConvertAll(b => b.name).ToArray());
        Assert.All(pm.Buildings, b => Assert.Equal("BuildingContainer", b.transform.parent.name));
        BuildGrid grid = GameObject.Find("BuildGridMain").GetComponent<BuildGrid>();
        // The grid is 40 by 40 cells less the eight footprints: 16 + 4 + 4 + 9 + four of 4 = 49,
        // so 1600 - 49 = 1551 empty spots.
        Assert.Equal(40 * 40 - (16 + 4 + 4 + 9 + 4 * 4), grid.GetEmptySpots().Count);
        // The card vault sets the card limit; the super unit is the army's.
        Assert.Equal(40, CardInventory.instance.CardMaximum);
        Assert.Single(pm.GetComponent<ArmyManager>().SuperUnits);
        Assert.Equal(1000, pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount);
        Assert.False(PlayerManager.IsLoading);
    }

    [Fact]
    public void SecondBootLoadsTheSaveBack()
    {
        Servers.Fresh("reboot");
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        PlayerManager pm = Servers.Boot();
        string id = UberNet.GetUberId();
        CardInfo house = CardLibrary.StringToCardChecked("CardStructHouseTech1");
        CardInventory.instance.GiveCard(house);
        // Waits for the saves the gift started to finish before counting, so the count's next rise
        // comes from pm.Save.
        Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0));
        int saves = Saves();
        pm.Save();
        Assert.True(Servers.RunUntil(() => Saves() > saves), Servers.LogText);

        Engine.Reset();
        Servers.NewProcess();
        pm = Servers.Boot();

        Assert.Equal(id, UberNet.GetUberId());
        Assert.Equal(1, CardInventory.instance.GetCardCount(house));
        Assert.Equal(8, pm.Buildings.Count);
    }
}
