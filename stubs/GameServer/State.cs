// Stand-in for the game's HTTP server: the stored state (accounts, sessions, attacks, shields, clans, orders) and the lookups every endpoint shares.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Player
    {
        public string Id;
        public List<string> Devices = new List<string>();
        public string UserName;
        public string Email;
        public string PasswordHash;
        public string DisplayName;
        public string GameCenterId;
        public string PushToken;
        public long TK;
        public long BC;
        public JsonObject Data = new JsonObject();
        public Dictionary<string, double> Stats = new Dictionary<string, double>();
        public List<string> GameCenterFriends = new List<string>();
        public List<Item> Inventory = new List<Item>();
        public List<string> Coupons = new List<string>();
    }

    public class Item
    {
        public string Id;
        public string ObjectName;
        public string ClassName;
        public string PurchaseDate;
        public string Annotation;
        public string CatalogVersion;
        public long? RemainingUses;
    }

    public class Session
    {
        public string PlayerId;
        public DateTime Expires;
        public string LastTargetId;
    }

    public class Attack
    {
        public string AttackerId;
        public string TargetId;
        public DateTime Expires;
    }

    public class Shield
    {
        public string PlayerId;
        public DateTime? Expires;
    }

    public class Member
    {
        public string Rank = "";
        public string State;
        public long Since;
    }

    public class Clan
    {
        public string Name;
        public string InviteMode;
        public string Motd;
        public Dictionary<string, Member> Members = new Dictionary<string, Member>();
    }

    public class Order
    {
        public string PlayerId;
        public JsonArray Contents;
        public Dictionary<string, long> Totals = new Dictionary<string, long>();
        public string Currency;
        public int Status;
        public JsonArray Items = new JsonArray();
    }

    public class State
    {
        public Dictionary<string, Player> Players = new Dictionary<string, Player>();
        public Dictionary<string, string> Tickets = new Dictionary<string, string>();
        public Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public Dictionary<string, Attack> Attacks = new Dictionary<string, Attack>();
        public Dictionary<string, Shield> Shields = new Dictionary<string, Shield>();
        public Dictionary<string, Clan> Clans = new Dictionary<string, Clan>();
        public Dictionary<string, Order> Orders = new Dictionary<string, Order>();
        public List<JsonNode> Feedback = new List<JsonNode>();
        public List<JsonNode> Events = new List<JsonNode>();
        public long Seq;
    }

    public partial class Server
    {
        const int SessionSeconds = 600;
        const int AttackSeconds = 300;

        Player PlayerById(string id)
        {
            Player p;
            return id != null && St.Players.TryGetValue(id, out p) ? p : null;
        }

        Player ByTicket(string ticket)
        {
            string id;
            return ticket != null && St.Tickets.TryGetValue(ticket, out id) ? PlayerById(id) : null;
        }

        /// <summary>The player of the login ticket (query "ticket", else the x-authorization header); 401 otherwise.</summary>
        Player Login(Req r)
        {
            Player p = ByTicket(r.Q("ticket") ?? r.Headers["x-authorization"]);
            if (p == null)
            {
                throw new Reply(401, Err(5000));
            }
            return p;
        }

        /// <summary>The live game session named by SessionTicket (query or body); error 5001 otherwise.</summary>
        Session Sess(Req r)
        {
            string ticket = r.Q("SessionTicket") ?? r.B("SessionTicket");
            Session s;
            if (ticket == null || !St.Sessions.TryGetValue(ticket, out s) || s.Expires <= Now || PlayerById(s.PlayerId) == null)
            {
                throw Fail(5001);
            }
            return s;
        }

        string NewTicket(Player p)
        {
            string t = NewId(16);
            St.Tickets[t] = p.Id;
            return t;
        }

        /// <summary>{"Data":{…}} with the player's keys, limited to Keys when given and without ExcludeKeys.</summary>
        static JsonObject DataOf(Player p, JsonNode request)
        {
            List<string> keys = StrList(request?["Keys"]);
            List<string> exclude = StrList(request?["ExcludeKeys"]);
            var data = new JsonObject();
            foreach (KeyValuePair<string, JsonNode> kv in p.Data)
            {
                if ((keys.Count == 0 || keys.Contains(kv.Key)) && !exclude.Contains(kv.Key))
                {
                    data[kv.Key] = kv.Value?.DeepClone();
                }
            }
            return new JsonObject { ["Data"] = data };
        }

        /// <summary>Merges the request's "Data" object into the player's keys; a null value removes a key.</summary>
        static void MergeData(Player p, JsonNode request)
        {
            JsonNode data = request?["Data"];
            if (data == null)
            {
                return;
            }
            if (!(data is JsonObject obj))
            {
                throw Http(400);
            }
            foreach (KeyValuePair<string, JsonNode> kv in obj.ToList())
            {
                if (kv.Value == null)
                {
                    p.Data.Remove(kv.Key);
                }
                else
                {
                    p.Data[kv.Key] = kv.Value.DeepClone();
                }
            }
        }

        static bool HasBase(Player p)
        {
            return p.Data.ToJsonString().Contains("\"BuildingInstances\"");
        }

        static double Stat(Player p, string name)
        {
            double v;
            return p.Stats.TryGetValue(name ?? "", out v) ? v : 0;
        }

        /// <summary>Adds to a balance (TK or BC); balances do not go below zero.</summary>
        static void Adjust(Player p, string code, long delta)
        {
            if (code == "TK") p.TK = Math.Max(0, p.TK + delta);
            else if (code == "BC") p.BC = Math.Max(0, p.BC + delta);
            else throw Http(400);
        }

        static JsonObject Balances(Player p)
        {
            return new JsonObject { ["TK"] = p.TK, ["BC"] = p.BC };
        }

        IEnumerable<KeyValuePair<string, Shield>> ActiveShields(string playerId)
        {
            return St.Shields.Where(s => s.Value.PlayerId == playerId && (s.Value.Expires == null || s.Value.Expires > Now));
        }

        Attack ActiveAttackBy(string playerId)
        {
            return St.Attacks.Values.FirstOrDefault(a => a.AttackerId == playerId && a.Expires > Now);
        }

        /// <summary>Drops sessions, attacks and shields whose time has passed.</summary>
        void Prune()
        {
            foreach (var s in St.Sessions.Where(s => s.Value.Expires <= Now).ToList()) St.Sessions.Remove(s.Key);
            foreach (var a in St.Attacks.Where(a => a.Value.Expires <= Now).ToList()) St.Attacks.Remove(a.Key);
            foreach (var s in St.Shields.Where(s => s.Value.Expires != null && s.Value.Expires <= Now).ToList()) St.Shields.Remove(s.Key);
        }
    }
}
