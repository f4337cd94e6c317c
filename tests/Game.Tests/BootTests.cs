using System.Reflection;
using UnityEngine;
using Xunit;

public class BootTests
{
    // Counts the LoadComplete that PlayerManager.PostLoad broadcasts over the Player object.
    public class LoadProbe : MonoBehaviour
    {
        public int loads;
        void LoadComplete() { loads++; }
    }

    // The start's scene, run until the base is shown: logged in, LoadComplete broadcast, no blocking dialog.
    static PlayerManager Boot()
    {
        BaseScene.Build();
        Engine.Frame(0.05f);
        GameObject player = GameObject.Find("Player");
        LoadProbe probe = player.AddComponent<LoadProbe>();
        Assert.True(Servers.RunUntil(() => probe.loads > 0 && !PanelBlockingDialog.IsOpen()), Servers.LogText);
        return player.GetComponent<PlayerManager>();
    }

    // A new process: the client's static net state is gone; PlayerPrefs (the device's storage) stay.
    public static void NewProcess()
    {
        typeof(UberNet).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    static int Saves()
    {
        lock (Servers.Log)
            return Servers.Log.FindAll(l => l.StartsWith("Save complete")).Count;
    }

    [Fact]
    public void BootLogsInAndShowsTheStartingBaseOnTheGrid()
    {
        Servers.Fresh("boot");
        NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        PlayerManager pm = Boot();

        Assert.True(UberNet.IsLoggedIn);
        Assert.Equal(new[] { "CommandCenter(Clone)", "WoodStorage1(Clone)", "TowerGun1(Clone)", "HouseTech1(Clone)" },
            pm.Buildings.ConvertAll(b => b.name).ToArray());
        Assert.All(pm.Buildings, b => Assert.Equal("BuildingContainer", b.transform.parent.name));
        BuildGrid grid = GameObject.Find("BuildGridMain").GetComponent<BuildGrid>();
        Assert.Equal(40 * 40 - (16 + 4 + 4 + 9), grid.GetEmptySpots().Count);
        Assert.Equal(1000, pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount);
        Assert.False(PlayerManager.IsLoading);
    }

    [Fact]
    public void SecondBootLoadsTheSaveBack()
    {
        Servers.Fresh("reboot");
        NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        PlayerManager pm = Boot();
        string id = UberNet.GetUberId();
        CardInfo house = CardLibrary.StringToCardChecked("CardStructHouseTech1");
        CardInventory.instance.GiveCard(house);
        Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0));
        int saves = Saves();
        pm.Save();
        Assert.True(Servers.RunUntil(() => Saves() > saves), Servers.LogText);

        Engine.Reset();
        NewProcess();
        pm = Boot();

        Assert.Equal(id, UberNet.GetUberId());
        Assert.Equal(1, CardInventory.instance.GetCardCount(house));
        Assert.Equal(4, pm.Buildings.Count);
    }
}
