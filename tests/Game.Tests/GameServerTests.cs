/*
 * Drives UberNet's login, session, save, display-name and leaderboard coroutines directly from a
 * test behaviour, in a built scene whose PlayerManager is disabled. LogIn simulates a new process
 * with an empty stored ticket and runs AutoLogin; Run starts a routine through Then, so a flag set
 * after it ends is what Servers.RunUntil waits on. Tests log in again between writing and reading,
 * so results must come back from the server.
 */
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
        // One frame lets the scene start before PlayerManager is disabled, so only the test calls
        // UberNet.
        GameObject.Find("Player").GetComponent<PlayerManager>().enabled = false;
    }

    static Requester LogIn()
    {
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        var requester = new GameObject("Requester").AddComponent<Requester>();
        // AutoLogin runs on the requester; IsLoggedIn is the only signal waited on.
        requester.StartCoroutine(UberNet.AutoLogin(requester));
        Assert.True(Servers.RunUntil(() => UberNet.IsLoggedIn), Servers.LogText);
        return requester;
    }

    static void Run(Requester requester, System.Collections.IEnumerator routine)
    {
        bool done = false;
        // Then yields on the inner coroutine, so done is set only after it has finished.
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

        // A second login from the same device id must return the same uber id.
        LogIn();
        Assert.Equal(id, UberNet.GetUberId());
    }

    [Fact]
    public void SaveThenLoadGivesItBack()
    {
        Scene("save");
        Requester requester = LogIn();
        // A session is begun before the data update.
        Run(requester, UberNet.BeginSession(requester));
        var deltas = new List<ModifyCurrencyParam> { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 250, "Test") };
        Run(requester, UberNet.UpdateCurrentPlayerData(deltas, "{ \"Data\": { \"Player\": { \"Marker\": 42 } } }", "1"));

        // Logs in again so the data below comes from the server, not client memory.
        LogIn();
        var data = new UberNet.LoadedGameData();
        Run(requester, UberNet.GetCurrentPlayerData(requester, data));
        Assert.False(data.bFailed, Servers.LogText);
        // Spaces are stripped so the check does not depend on how the saved JSON is formatted.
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

        // A second device asks for the same taken name with the second argument true; no error
        // comes back, and it gets a name that starts with the one asked for but differs.
        Scene("name2");
        requester = LogIn();
        var error = new UberNet.StringWrapper();
        Run(requester, UberNet.UpdateDisplayName(name, true, error));
        Assert.True(string.IsNullOrEmpty(error.str), error.str);
        Assert.StartsWith(name, UberNet.DisplayName);
        Assert.NotEqual(name, UberNet.DisplayName);
    }

    // Every player is on the boards: a new player who never wrote its medals has a rank, its league and its row.
    [Fact]
    public void NewPlayerHasARankOnTheMedalsBoard()
    {
        Servers.Fresh("rank");
        Servers.NewProcess();
        Servers.Boot();
        string name = "Rank" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
        Run(new GameObject("Requester").AddComponent<Requester>(), UberNet.UpdateDisplayName(name, false));
        Assert.True(Servers.RunUntil(() => LeaderboardDivisionManager.GetDivision() != null), Servers.LogText);

        Scenes.Run("click ButtonBattle");
        Scenes.Run("click AttackUI/ButtonLeaderboard");
        PanelLeaderboard board = GameObject.Find("Player").GetComponent<UIPanelReferences>().Leaderboard;
        LeaderboardElement row = null;
        Assert.True(Servers.RunUntil(() => (row = System.Array.Find(board.GetComponentsInChildren<LeaderboardElement>(), r => r.DisplayNameLabel.text == name)) != null), Servers.LogText);
        // The row's rank equals the division's rank index plus one, and its value is "0" for a
        // player with no medals.
        Assert.Equal((LeaderboardDivisionManager.GetRankIndex() + 1).ToString(), row.RankLabel[0].text);
        Assert.Equal("0", row.ValueLabel.text);
        Assert.DoesNotContain("Exception", Servers.LogText);
    }
}
