// Stand-in for the game's HTTP server (the endpoints UberNet calls): a local console program whose state lives in memory and, if given a data file, in JSON.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// Usage: GameServer [port] [data-file] (a number is the port). Without them the port comes from
    /// GAMESERVER_PORT (default 8642) and the data file from GAMESERVER_DATA (none: memory only).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string portText = args.FirstOrDefault(a => a.All(char.IsDigit)) ?? Environment.GetEnvironmentVariable("GAMESERVER_PORT");
            int port = string.IsNullOrEmpty(portText) ? 8642 : int.Parse(portText);
            string dataFile = args.FirstOrDefault(a => !a.All(char.IsDigit)) ?? Environment.GetEnvironmentVariable("GAMESERVER_DATA");
            var server = new Server(string.IsNullOrEmpty(dataFile) ? null : dataFile, AppContext.BaseDirectory);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.Out.WriteLine("listening on http://127.0.0.1:" + port + "/");
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Task.Run(() => server.Handle(ctx));
            }
        }
    }

    /// <summary>One request as the handlers see it: path, query, headers and the JSON body.</summary>
    public class Req
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public JsonNode Body;

        public string Q(string name) { return Query[name]; }
        public string B(string name) { return Server.Str(Body, name); }
    }

    /// <summary>Ends a request early with a status and a JSON body (status 200 for an ErrorCode answer).</summary>
    public class Reply : Exception
    {
        public int Status;
        public JsonNode Body;
        public Reply(int status, JsonNode body) { Status = status; Body = body; }
    }

    public partial class Server
    {
        static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly JsonSerializerOptions StateJson = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly Dictionary<string, Func<Req, JsonNode>> routes = new Dictionary<string, Func<Req, JsonNode>>();
        readonly string dataFile;
        string lastSaved;
        State St;
        readonly JsonObject TitleData;
        readonly JsonObject Catalog;

        public Server(string dataFile, string baseDir)
        {
            this.dataFile = dataFile;
            TitleData = JsonNode.Parse(File.ReadAllText(Path.Combine(baseDir, "titledata.json"))).AsObject();
            Catalog = JsonNode.Parse(File.ReadAllText(Path.Combine(baseDir, "catalog.json"))).AsObject();
            if (dataFile != null && File.Exists(dataFile))
            {
                lastSaved = File.ReadAllText(dataFile);
                St = JsonSerializer.Deserialize<State>(lastSaved, StateJson);
            }
            St = St ?? new State();
            AccountRoutes();
            PlayRoutes();
            ClanRoutes();
            ShopRoutes();
        }

        /// <summary>Registers a handler. Paths are matched case-insensitively; "*/name" matches any
        /// two-segment path ending in name (the session API's segment).</summary>
        void On(string path, Func<Req, JsonNode> handler)
        {
            routes[path.ToLowerInvariant()] = handler;
        }

        public void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string text;
            try
            {
                Req req = Read(ctx.Request);
                string key = req.Path.ToLowerInvariant().TrimEnd('/');
                Func<Req, JsonNode> handler;
                if (!routes.TryGetValue(key, out handler) && key.Count(c => c == '/') == 2)
                {
                    routes.TryGetValue("*" + key.Substring(key.LastIndexOf('/')), out handler);
                }
                if (handler == null)
                {
                    throw Http(404);
                }
                JsonNode result;
                lock (this)
                {
                    try
                    {
                        Prune();
                        result = handler(req);
                    }
                    finally
                    {
                        Persist();
                    }
                }
                text = result == null ? "{}" : result.ToJsonString(JsonOut);
            }
            catch (Reply r)
            {
                status = r.Status;
                text = (r.Body ?? new JsonObject()).ToJsonString(JsonOut);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(ctx.Request.Url + ": " + e);
                status = e is JsonException || e is InvalidOperationException || e is FormatException ? 400 : 500;
                text = new JsonObject { ["ErrorCode"] = status, ["ErrorMessage"] = e.Message }.ToJsonString(JsonOut);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("response failed: " + e.Message);
            }
        }

        /// <summary>Reads the body (gunzipped when Content-Encoding says gzip) and parses it as JSON.</summary>
        static Req Read(HttpListenerRequest r)
        {
            Stream body = r.InputStream;
            if ((r.Headers["Content-Encoding"] ?? "").ToLowerInvariant().Contains("gzip"))
            {
                body = new GZipStream(body, CompressionMode.Decompress);
            }
            string text = new StreamReader(body, Encoding.UTF8).ReadToEnd();
            return new Req
            {
                Method = r.HttpMethod,
                Path = r.Url.AbsolutePath,
                Query = r.QueryString,
                Headers = r.Headers,
                Body = text.Trim().Length == 0 ? null : JsonNode.Parse(text),
            };
        }

        /// <summary>Writes the state to the data file when it changed (temp file, then rename).</summary>
        void Persist()
        {
            if (dataFile == null)
            {
                return;
            }
            string json = JsonSerializer.Serialize(St, StateJson);
            if (json != lastSaved)
            {
                string tmp = dataFile + ".tmp";
                File.WriteAllText(tmp, json);
                File.Move(tmp, dataFile, true);
                lastSaved = json;
            }
        }

        // ---- small helpers shared by the endpoint files ----

        public static string Str(JsonNode node, string name)
        {
            JsonValue v = (node as JsonObject)?[name] as JsonValue;
            return v == null ? null : v.ToString();
        }

        static List<string> StrList(JsonNode node)
        {
            var list = new List<string>();
            if (node is JsonArray a)
            {
                foreach (JsonNode n in a)
                {
                    if (n != null) list.Add(n.ToString());
                }
            }
            return list;
        }

        static JsonArray Arr(IEnumerable<JsonNode> items)
        {
            return new JsonArray(items.ToArray());
        }

        static Reply Http(int status)
        {
            return new Reply(status, new JsonObject { ["ErrorCode"] = status });
        }

        /// <summary>An error code in the body of a 200 answer (UberNet's ErrorCodes).</summary>
        static Reply Fail(int code)
        {
            return new Reply(200, Err(code));
        }

        static JsonObject Err(int code)
        {
            return new JsonObject { ["ErrorCode"] = code };
        }

        static DateTime Now { get { return DateTime.UtcNow; } }

        /// <summary>UTC time without fractional seconds, as the client's Expires parsing needs.</summary>
        static string Time(DateTime t)
        {
            return t.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A number that always keeps a fraction (1500.0), for fields the client casts to double.</summary>
        static JsonNode Dbl(double d)
        {
            string s = d.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            return JsonNode.Parse(s.Contains('.') || s.Contains('E') ? s : s + ".0");
        }

        static string NewId(int bytes = 8)
        {
            return Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }
    }
}
