using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The game server stand-in through UberNet's own coroutines, as a fresh client process would call them.
public class GameServerTests
{
    public class Requester : MonoBehaviour
    {
        void LanritroNetLoginSucceeded() { }
    }

    // The client's scene (its login path reads the Player object) with PlayerManager held back, so only the test calls UberNet.
    static void Scene(string deviceId)
    {
        Servers.Fresh(deviceId);
        BaseScene.Build();
        Engine.Frame(0.05f);
        GameObject.Find("Player").GetComponent<PlayerManager>().enabled = false;
    }

    static Requester LogIn()
    {
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        var requester = new GameObject("Requester").AddComponent<Requester>();
        requester.StartCoroutine(UberNet.AutoLogin(requester));
        Assert.True(Servers.RunUntil(() => UberNet.IsLoggedIn), Servers.LogText);
        return requester;
    }

    static void Run(Requester requester, System.Collections.IEnumerator routine)
    {
        bool done = false;
        requester.StartCoroutine(Then(requester, routine, () => done = true));
        Assert.True(Servers.RunUntil(() => done), Servers.LogText);
    }

    static System.Collections.IEnumerator Then(Requester requester, System.Collections.IEnumerator routine, System.Action after)
    {
        yield return requester.StartCoroutine(routine);
        after();
    }

    [Fact]
    public void LoginByDeviceIdGivesTheSameAccountAgain()
    {
        Scene("login");
        LogIn();
        string id = UberNet.GetUberId();
        Assert.False(string.IsNullOrEmpty(id));

        LogIn();
        Assert.Equal(id, UberNet.GetUberId());
    }

    [Fact]
    public void SaveThenLoadGivesItBack()
    {
        Scene("save");
        Requester requester = LogIn();
        Run(requester, UberNet.BeginSession(requester));
        var deltas = new List<ModifyCurrencyParam> { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 250, "Test") };
        Run(requester, UberNet.UpdateCurrentPlayerData(deltas, "{ \"Data\": { \"Player\": { \"Marker\": 42 } } }", "1"));

        LogIn();
        var data = new UberNet.LoadedGameData();
        Run(requester, UberNet.GetCurrentPlayerData(requester, data));
        Assert.False(data.bFailed, Servers.LogText);
        Assert.Contains("\"Marker\":42", data.SaveData.Replace(" ", ""));
        Assert.Equal(250, UberNet.GetServerCurrency("TK"));
    }

    [Fact]
    public void TakenDisplayNameReachesTheConflictBranch()
    {
        string name = "Zed" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
        Scene("name1");
        Requester requester = LogIn();
        Run(requester, UberNet.UpdateDisplayName(name, false));
        Assert.Equal(name, UberNet.DisplayName);

        Scene("name2");
        requester = LogIn();
        var error = new UberNet.StringWrapper();
        Run(requester, UberNet.UpdateDisplayName(name, true, error));
        Assert.False(string.IsNullOrEmpty(error.str), Servers.LogText);
        Assert.StartsWith(name, UberNet.DisplayName);
        Assert.NotEqual(name, UberNet.DisplayName);
    }
}
