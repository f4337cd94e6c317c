using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the tests start beside the game: the game server stand-in (in this process) and the
// settings that point the client at it and at the local XMPP server (Prosody, started by stubs/prosody/run.sh).
public static class Servers
{
    static string gameServerUrl;

    public static string GameServerUrl
    {
        get
        {
            if (gameServerUrl == null)
            {
                // The port Prosody checks tickets against (stubs/prosody/run.sh); one already running there is used.
                const int port = 8642;
                if (!Accepts(port))
                    new Thread(() => GameServer.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
                for (int i = 0; i < 400 && !Accepts(port); i++)
                    Thread.Sleep(50);
                gameServerUrl = "http://127.0.0.1:" + port;
            }
            return gameServerUrl;
        }
    }

    // Whether something listens on the port (not found by connecting: a connection while .NET's HttpListener starts can
    // break its start).
    static bool Accepts(int port)
    {
        return Array.Exists(System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(), e => e.Port == port);
    }

    // A fresh world for one test: engine reset, client pointed at the stand-ins, this device's own id.
    public static void Fresh(string deviceId)
    {
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + Environment.ProcessId + ".json"));
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", GameServerUrl);
        Environment.SetEnvironmentVariable("GAME_XMPP_HOST", "localhost");
        Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", deviceId + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Engine.Reset();
        PlayerPrefs.SetString("ticket_live", ""); // a new device has no login ticket
        lock (Log) Log.Clear(); // a connection of the last test may still be logging from its thread
        Engine.LogSink = line => { lock (Log) Log.Add(line); };
    }

    // What the game logged since Fresh, for a failing test's message.
    public static readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();
    public static string LogText { get { lock (Log) return string.Join("\n", Log); } }

    // Counts the LoadComplete that PlayerManager.PostLoad broadcasts over the Player object.
    public class LoadProbe : MonoBehaviour
    {
        public int loads;
        void LoadComplete() { loads++; }
    }

    // The start's scene, run until the base is shown: logged in, LoadComplete broadcast, no blocking dialog.
    public static PlayerManager Boot()
    {
        BaseScene.Build();
        Engine.Frame(0.05f);
        GameObject player = GameObject.Find("Player");
        Assert.True(player != null, LogText);
        LoadProbe probe = player.AddComponent<LoadProbe>();
        Assert.True(RunUntil(() => probe.loads > 0 && !PanelBlockingDialog.IsOpen()), LogText);
        return player.GetComponent<PlayerManager>();
    }

    // A new process: the client's static net state is gone; PlayerPrefs (the device's storage) stay.
    public static void NewProcess()
    {
        const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        typeof(UberNet).GetField("internalInstance", hidden).SetValue(null, null);
        typeof(PlayerManager).GetField("internalGameMode", hidden).SetValue(null, PlayerManager.EGameMode.NORMAL);
        UberNet.LoginForAccountTransfer = UberNet.CancelExtendSession = PlayerManager.DoNotCopyBase = false;
        UberNet.ModifyVCBCount = 0;
        typeof(UberNet).GetProperty("performingSaveCount").SetValue(null, 0);
        IdleMonitor.bForceIdle = IdleMonitor.IsIdling = false;
        typeof(UIManager).GetField("internalInstance", hidden).SetValue(null, null);
        typeof(ApproachTileManager).GetField("bIsEditMode", hidden).SetValue(null, false);
        CardHandUI.bIsWorldMode = true;
        CardHandUI.bIsLibraryMode = false;
        typeof(CardBaseUsage).GetProperty("bCardUseMode").SetValue(null, true);
        typeof(CardSpawnBuilding).GetProperty("bBuildingPending").SetValue(null, false);
    }

    // Runs frames until the condition holds (or the time is out), as the start's loop would. A pause of 50 ms or more
    // after each 0.05 s frame keeps game time from running ahead of the clock.
    public static bool RunUntil(Func<bool> done, float seconds = 20f, int pauseMs = 5)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
                return false;
            Engine.Frame(0.05f);
            Thread.Sleep(pauseMs);
        }
        return true;
    }
}
