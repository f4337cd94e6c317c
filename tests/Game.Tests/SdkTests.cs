/*
 * Checks outside-library paths the game uses: gzip save upload and download through UberNet
 * against a local HTTP listener, a saved defense list written out and read back with
 * JSONSerializeOut and JSONSerializeIn, and a store purchase that fails and is shown in the
 * confirm dialog. The save test points GAME_SERVER_URL at the listener and restores it in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The outside libraries as the game's code uses them: SharpZipLib, MiniJSON, the store.
public class SdkTests
{
    [Fact]
    public void SaveGameGzipsTheBodyAndLoadGameGunzipsItBack()
    {
        Servers.Fresh("gzip");
        Scenes.Player();
        Scenes.LogIn();

        // A save store that keeps the body as sent and serves it back with its Content-Encoding.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var store = new HttpListener();
        store.Prefixes.Add(url + "/");
        store.Start();
        byte[] body = null;
        string encoding = null;
        // Background thread: a POST stores the raw body and its Content-Encoding; any other
        // request gets that stored body back with the same header, so the client must decompress
        // it itself.
        new Thread(() =>
        {
            while (store.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws HttpListenerException once the store is stopped, which ends
                // the thread.
                try { ctx = store.GetContext(); } catch (HttpListenerException) { return; }
                if (ctx.Request.HttpMethod == "POST")
                {
                    var copy = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(copy);
                    encoding = ctx.Request.Headers["Content-Encoding"];
                    body = copy.ToArray();
                }
                else
                {
                    ctx.Response.AddHeader("Content-Encoding", encoding);
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                ctx.Response.Close();
            }
        }) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
        try
        {
            // 5000 repeated characters make the body compress well, so the gzipped upload is
            // shorter than the text.
            string save = "{\"Player\":{\"x\":42,\"Name\":\"" + new string('a', 5000) + "\"}}";
            Scenes.Host host = new GameObject("Host").AddComponent<Scenes.Host>();
            host.StartCoroutine(UberNet.SaveGame(save));
            Assert.True(Servers.RunUntil(() => body != null), Servers.LogText);
            Assert.Equal("gzip", encoding);
            Assert.True(body.Length < save.Length);

            UberNet.LoadedGameData loaded = new UberNet.LoadedGameData();
            host.StartCoroutine(UberNet.LoadGame(loaded));
            Assert.True(Servers.RunUntil(() => loaded.SaveData != null || loaded.bFailed), Servers.LogText);
            // The loaded text must equal the saved text exactly.
            Assert.Equal(save, loaded.SaveData);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", Servers.GameServerUrl);
            store.Stop();
        }
    }

    [Fact]
    public void SaveDocumentWrittenOutReadsBackIn()
    {
        Servers.Fresh("save");
        SavedDefenseData saved = new GameObject("Player").AddComponent<SavedDefenseData>();
        DateTime now = UberNet.UtcNow;
        // Subtracting the sub-second remainder drops fractions, e.g. 12:00:00.734 becomes
        // 12:00:00, then five hours are taken off, so the equality below does not rest on
        // fractional seconds.
        DateTime earlier = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond).AddHours(-5);
        // A quoted name, a negative ticket count and both values of bRevengeTaken are in the round
        // trip.
        saved.DefenseList.Add(new SavedDefenseData.DefenseData { LanritroId = "a1", DisplayName = "Ann \"A\"", Tickets = 12, Timestamp = earlier, bRevengeTaken = true });
        saved.DefenseList.Add(new SavedDefenseData.DefenseData { LanritroId = "b2", DisplayName = "Bob", Tickets = -3, Timestamp = earlier.AddMinutes(30) });
        JSONSerializeOut output = new JSONSerializeOut();
        output.BeginSerializeOut();
        Assert.True(output.SerializeObject("SavedDefenseData", saved));
        string document;
        Assert.True(output.EndSerializeOut(out document));

        SavedDefenseData loaded = new GameObject("Loaded").AddComponent<SavedDefenseData>();
        JSONSerializeIn input = new JSONSerializeIn();
        Assert.True(input.BeginSerializeIn(document));
        Assert.True(input.SerializeObject("SavedDefenseData", loaded));
        // Entries are compared as tuples, in order.
        Assert.Equal(
            saved.DefenseList.Select(d => (d.LanritroId, d.DisplayName, d.Tickets, d.Timestamp, d.bRevengeTaken)),
            loaded.DefenseList.Select(d => (d.LanritroId, d.DisplayName, d.Tickets, d.Timestamp, d.bRevengeTaken)));
    }

    [Fact]
    public void UnpaidStorePurchaseFailsAndIsReported()
    {
        Servers.Fresh("store");
        GameObject player = Scenes.Player();
        PanelConfirmDialog dialog = Scenes.ConfirmDialog(player);
        PurchaseableProductSpec products = Scenes.Inactive<PurchaseableProductSpec>("Monetization");
        // A single product spec, set before the object is activated.
        products.specs = new[] { new PurchaseableProductSpec.Spec { AndroidProductID = "caps_100", UberProductID = "CAPS00", Value = 100 } };
        products.gameObject.SetActive(true);
        bool? succeeded = null;
        string message = null;
        products.ProductManager.OnPurchaseComplete += (ok, productId, text) => { succeeded = ok; message = text; };

        // The store answers a frame later that billing is supported; only then is a purchase requested.
        for (int i = 0; i < 3; i++)
            Engine.Frame(0.05f);
        products.ProductManager.RequestPurchase("caps_100");

        Assert.True(Servers.RunUntil(() => succeeded != null), Servers.LogText);
        Assert.False(succeeded.Value);
        // The purchase fails with message "unpaid", and the same text reaches the dialog under the
        // PurchaseFailedTitle title.
        Assert.Equal("unpaid", message);
        Assert.True(Servers.RunUntil(() => dialog.TitleLabel.text == "PurchaseFailedTitle"), Servers.LogText);
        Assert.Equal("unpaid", dialog.DescriptionLabel.text);
    }
}
