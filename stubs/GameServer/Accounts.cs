// Stand-in for the game's HTTP server: version gate, sign-in (device id, name and password), registration, user info, display names and the friends list.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>JSON keys whose spelling follows the client (UberNet).</summary>
    static class K
    {
        public const string IdString = "UberIdString";
        public const string Name = "UberName";
        public const string Id = "UberId";
        public const string TargetId = "TargetUberId";
        public const string PlayerId = "PlayerUberId";
        public const string FriendId = "FriendUberId";
    }

    public partial class Server
    {
        // Registration error codes (the client shows the localized text "RegisterError<code>").
        const int NameTaken = 1001, BadPassword = 1002, BadEmail = 1003, AlreadyRegistered = 1004;

        void AccountRoutes()
        {
            // The version the title requires; the client accepts it when it is not above its own.
            On("/launcher/clientversion", r => JsonValue.Create(int.Parse(Str(TitleData, "ClientVersion"))));

            On("/gameclient/loginfromandroiddevice", r =>
            {
                string device = r.B("AndroidDeviceId");
                if (string.IsNullOrEmpty(device)) throw Http(400);
                Player p = St.Players.Values.FirstOrDefault(x => x.Devices.Contains(device)) ?? NewPlayer(device);
                return new JsonObject { ["SessionTicket"] = NewTicket(p) };
            });

            On("/gc/authenticate", r =>
            {
                string name = r.B(K.Name);
                Player p = St.Players.Values.FirstOrDefault(x => x.UserName != null && string.Equals(x.UserName, name, StringComparison.OrdinalIgnoreCase));
                if (p == null || p.PasswordHash != Hash(r.B("Password"))) throw Http(401);
                return new JsonObject { ["SessionTicket"] = NewTicket(p) };
            });

            // There is no Facebook sign-in service here.
            On("/gameclient/facebooklogin", r => { throw Http(401); });

            On("/gc/userinfo", r =>
            {
                Player p = ByTicket(r.Q("ticket"));
                if (p == null)
                {
                    // An empty id is how the client learns that its stored ticket is no longer valid.
                    return new JsonObject { [K.IdString] = "", ["ErrorCode"] = 5000 };
                }
                var titleData = new JsonObject { ["VirtualCurrency"] = Balances(p) };
                if (p.DisplayName != null) titleData["DisplayName"] = p.DisplayName;
                var o = new JsonObject { [K.IdString] = p.Id, ["UserTitleData"] = titleData };
                if (p.UserName != null) o[K.Name] = p.UserName;
                if (p.GameCenterId != null) o["GameCenterId"] = p.GameCenterId;
                return o;
            });

            On("/gameclient/registeruser", r =>
            {
                int error = CheckRegistration(r);
                if (error != 0) return Err(error);
                Player p = NewPlayer(null);
                SetCredentials(p, r);
                return new JsonObject { [K.Id] = p.Id };
            });

            On("/gameclient/completeuserregistration", r =>
            {
                Player p = Login(r);
                int error = p.UserName != null ? AlreadyRegistered : CheckRegistration(r);
                if (error != 0) return Err(error);
                SetCredentials(p, r);
                return new JsonObject { [K.Id] = p.Id };
            });

            On("/gameclient/updateusertitledisplayname", r =>
            {
                Player p = Login(r);
                string name = (r.B("DisplayName") ?? "").Trim();
                if (name.Length > 25) name = name.Substring(0, 25);
                if (name.Length == 0) throw Http(400);
                if (St.Players.Values.Any(x => x != p && string.Equals(x.DisplayName, name, StringComparison.OrdinalIgnoreCase))) throw Http(409);
                p.DisplayName = name;
                return new JsonObject { ["Result"] = "Success", ["DisplayName"] = name };
            });

            On("/gameclient/iosdevicepushnotificationregistration", r => { Login(r).PushToken = r.B("DeviceToken"); return null; });
            On("/gameclient/registergamecenter", r => { Login(r).GameCenterId = r.Q("GameCenterId"); return null; });
            On("/gameclient/updategamecenterfriends", r => { Login(r).GameCenterFriends = StrList(r.Body?["GameCenterIds"]); return null; });

            // Friends are the players whose Game Center ids the player reported.
            On("/gameclient/getuberfriendslist", r =>
            {
                Player me = Login(r);
                return Arr(St.Players.Values
                    .Where(p => p != me && p.GameCenterId != null && me.GameCenterFriends.Contains(p.GameCenterId))
                    .Select(p => (JsonNode)new JsonObject
                    {
                        ["TrueDisplayName"] = p.DisplayName ?? p.UserName ?? "",
                        [K.FriendId] = p.Id,
                        ["FriendGameCenterId"] = p.GameCenterId,
                    }));
            });
        }

        Player NewPlayer(string device)
        {
            var p = new Player { Id = NewId() };
            if (device != null) p.Devices.Add(device);
            St.Players[p.Id] = p;
            return p;
        }

        int CheckRegistration(Req r)
        {
            string name = r.B("UserName");
            string password = r.B("Password");
            if (string.IsNullOrEmpty(name) || St.Players.Values.Any(x => string.Equals(x.UserName, name, StringComparison.OrdinalIgnoreCase))) return NameTaken;
            if (string.IsNullOrEmpty(password) || password != r.B("ConfirmPassword")) return BadPassword;
            if (string.IsNullOrEmpty(r.B("Email")) || !r.B("Email").Contains('@')) return BadEmail;
            return 0;
        }

        static void SetCredentials(Player p, Req r)
        {
            p.UserName = r.B("UserName");
            p.Email = r.B("Email");
            p.PasswordHash = Hash(r.B("Password"));
        }

        static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
        }
    }
}
