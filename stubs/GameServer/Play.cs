// Stand-in for the game's HTTP server: game sessions, save and load, currency, attacks and matchmaking, statistics, shields and leaderboards.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        void PlayRoutes()
        {
            // ---- sessions ----
            On("*/beginsession", r =>
            {
                Player p = ByTicket(r.B("UberNetTicket"));
                if (p == null) return Err(5000);
                foreach (string old in St.Sessions.Where(s => s.Value.PlayerId == p.Id).Select(s => s.Key).ToList()) EndSession(old);
                string ticket = NewId(16);
                St.Sessions[ticket] = new Session { PlayerId = p.Id, Expires = Now.AddSeconds(SessionSeconds) };
                return new JsonObject { ["SessionTicket"] = ticket, ["Expires"] = Time(St.Sessions[ticket].Expires) };
            });
            On("*/getsession", r =>
            {
                Player p = ByTicket(r.Q("UberNetTicket"));
                if (p == null) return Err(5000);
                string live = St.Sessions.Where(s => s.Value.PlayerId == p.Id).Select(s => s.Key).FirstOrDefault();
                return live == null ? Err(5013) : new JsonObject { ["SessionTicket"] = live, ["Expires"] = Time(St.Sessions[live].Expires) };
            });
            On("*/extendsession", r =>
            {
                Session s = Sess(r);
                s.Expires = Now.AddSeconds(SessionSeconds);
                return new JsonObject { ["Expires"] = Time(s.Expires) };
            });
            On("*/endsession", r => { EndSession(r.Q("SessionTicket") ?? ""); return null; });

            // ---- save and load ----
            On("/gameclient/usercustomdata", r =>
            {
                Player p = Login(r);
                if (r.Method == "GET") return DataOf(p, null);
                MergeData(p, r.Body);
                return null;
            });
            On("/gameclient/usercustomdatakeys", r => new JsonObject { ["Keys"] = Arr(Login(r).Data.Select(kv => (JsonNode)kv.Key)) });
            On("*/getcurrentplayerdata", r => DataOf(SessPlayer(r), r.Body));
            On("*/updatecurrentplayerdata", r => { MergeData(SessPlayer(r), r.Body); return null; });
            On("*/updatecurrentplayerdataandvirtualcurrencybalance", r =>
            {
                Player p = SessPlayer(r);
                MergeData(p, r.Body);
                if (r.Body?["VirtualCurrencyAdjustments"] is JsonObject adj)
                {
                    foreach (KeyValuePair<string, JsonNode> kv in adj) Adjust(p, kv.Key, (long)kv.Value);
                }
                return new JsonObject { ["VirtualCurrencyBalances"] = Balances(p) };
            });
            On("*/modifyvirtualcurrencybalance", r =>
            {
                Player p = SessPlayer(r);
                Adjust(p, r.Q("virtualCurrency"), long.Parse(r.Q("amount") ?? "0"));
                return new JsonObject { ["ErrorCode"] = 0, ["VirtualCurrencyBalances"] = Balances(p) };
            });
            // Third-party data: AuthId names the player whose data is read or written.
            On("/gameclient/getusercustomdata3rdparty", r => { Login(r); return DataOf(PlayerById(r.Q("AuthId")) ?? throw Http(404), null); });
            On("/gameclient/updateusercustomdata3rdparty", r => { Login(r); MergeData(PlayerById(r.B("AuthId")) ?? throw Http(404), r.Body); return null; });

            // ---- attacks ----
            On("*/attackclosestmatchingplayer", r =>
            {
                Session s = Sess(r);
                Player me = PlayerById(s.PlayerId);
                if (ActiveAttackBy(me.Id) != null) return Err(5011);
                List<string> avoid = StrList(r.Body?["PlayersToAvoid"]);
                string stat = r.B("StatName") ?? "MatchmakeValue";
                double mine = Stat(me, stat);
                List<Player> candidates = St.Players.Values
                    .Where(p => p != me && !avoid.Contains(p.Id) && HasBase(p))
                    .OrderBy(p => Math.Abs(Stat(p, stat) - mine)).ToList();
                if (candidates.Count == 0) return Err(5003);
                Player target = candidates.FirstOrDefault(p => Blocker(p, me.Id) == 0);
                return target == null ? Err(Blocker(candidates[0], me.Id)) : StartAttack(s, me, target);
            });
            On("*/attackplayer", r =>
            {
                Session s = Sess(r);
                Player me = PlayerById(s.PlayerId);
                Player target = PlayerById(r.Q(K.TargetId));
                if (target == null || target == me) return Err(5007);
                if (ActiveAttackBy(me.Id) != null) return Err(5011);
                int blocker = Blocker(target, me.Id);
                return blocker != 0 ? Err(blocker) : StartAttack(s, me, target);
            });
            On("*/extendattack", r =>
            {
                Attack a = MyAttack(r);
                a.Expires = Now.AddSeconds(AttackSeconds);
                return new JsonObject { ["Expires"] = Time(a.Expires) };
            });
            On("*/endattack", r => { MyAttack(r); St.Attacks.Remove(r.Q("AttackId")); return null; });
            On("*/getattacktargetdata", r => DataOf(PlayerById(MyAttack(r).TargetId), r.Body));
            // The attacker's result is stored on the defender under 3rdParty_<attacker id> (one per attacker,
            // replaced by each update), which the defender reads on the next load.
            On("*/updateattacktargetdata", r =>
            {
                Attack a = MyAttack(r);
                PlayerById(a.TargetId).Data["3rdParty_" + a.AttackerId] = (r.Body?["Data"] as JsonObject ?? throw Http(400)).DeepClone();
                return null;
            });
            On("*/getobservedplayerdata", r =>
            {
                Sess(r);
                Player p = PlayerById(r.Q(K.PlayerId));
                return p == null ? Err(5007) : DataOf(p, r.Body);
            });
            On("/gameacquisition/matchmakewithplayer", r =>
            {
                Player me = Login(r);
                string stat = r.B("StatName") ?? "MatchmakeValue";
                Player p = r.B("ForceMatch") != null ? PlayerById(r.B("ForceMatch")) : St.Players.Values
                    .Where(x => x != me && HasBase(x)).OrderBy(x => Math.Abs(Stat(x, stat) - Stat(me, stat))).FirstOrDefault();
                if (p == null) return Err(5003);
                return new JsonObject { [K.Id] = p.Id, ["StatValue"] = Dbl(Stat(p, stat)), ["AuthId"] = p.Id, ["DisplayName"] = p.DisplayName ?? "" };
            });

            // ---- statistics ----
            On("*/updateplayerstatistics", r => { SetStats(SessPlayer(r), r.Body); return null; });
            On("*/updateattacktargetstatistics", r =>
            {
                Session s = Sess(r);
                Player target = PlayerById(ActiveAttackBy(s.PlayerId)?.TargetId ?? s.LastTargetId);
                if (target == null) return Err(5006);
                SetStats(target, r.Body);
                return null;
            });
            On("/gameclient/updateuserstatisticsv2", r => { SetStats(Login(r), r.Body); return null; });

            // ---- shields ----
            On("*/addshield", r =>
            {
                Session s = Sess(r);
                Player p = PlayerById(r.Q(K.PlayerId) ?? s.PlayerId);
                if (p == null) return Err(5007);
                string seconds = r.Q("DurationInSeconds");
                var shield = new Shield { PlayerId = p.Id, Expires = seconds == null ? (DateTime?)null : Now.AddSeconds(int.Parse(seconds)) };
                string id = NewId();
                St.Shields[id] = shield;
                return new JsonObject { ["Shield"] = ShieldJson(id, shield) };
            });
            On("*/getshields", r =>
            {
                Session s = Sess(r);
                return new JsonObject { ["Shields"] = Arr(ActiveShields(r.Q(K.PlayerId) ?? s.PlayerId).Select(kv => (JsonNode)ShieldJson(kv.Key, kv.Value))) };
            });
            On("*/removeshield", r =>
            {
                Sess(r);
                return St.Shields.Remove(r.Q("ShieldId") ?? "") ? new JsonObject() : Err(5008);
            });

            // ---- leaderboards (positions count from 0) ----
            On("*/getleaderboard", r => { Sess(r); return Board(PlayerRows(r.B("StatName")), Pos(r), Max(r), K.Id); });
            On("*/getleaderboardaroundplayer", r => { Sess(r); return Around(PlayerRows(r.B("StatName")), r.B(K.Id), Max(r), K.Id); });
            On("*/getclanleaderboard", r => { Sess(r); return Board(ClanRows(r.B("StatName")), Pos(r), Max(r), "ClanId"); });
            On("*/getleaderboardaroundclan", r => { Sess(r); return Around(ClanRows(r.B("StatName")), r.B("ClanId"), Max(r), "ClanId"); });
            On("*/getclanmembersleaderboard", r =>
            {
                Login(r);
                Clan c = ClanById(r.B("ClanId"));
                string stat = r.B("StatName");
                var rows = ActiveMembers(c).Select(m => PlayerById(m.Key)).Where(p => p != null)
                    .Select(p => Row(p.Id, p.DisplayName, Stat(p, stat))).OrderByDescending(x => x.Value).ThenBy(x => x.Id).ToList();
                return Board(rows, 0, rows.Count, K.Id);
            });
        }

        Player SessPlayer(Req r)
        {
            return PlayerById(Sess(r).PlayerId);
        }

        void EndSession(string ticket)
        {
            Session s;
            if (St.Sessions.TryGetValue(ticket, out s))
            {
                St.Sessions.Remove(ticket);
                foreach (var a in St.Attacks.Where(a => a.Value.AttackerId == s.PlayerId).ToList()) St.Attacks.Remove(a.Key);
            }
        }

        /// <summary>5004 when someone else is attacking the player, 5005 when shielded, else 0.</summary>
        int Blocker(Player p, string attackerId)
        {
            if (St.Attacks.Values.Any(a => a.TargetId == p.Id && a.AttackerId != attackerId && a.Expires > Now)) return 5004;
            return ActiveShields(p.Id).Any() ? 5005 : 0;
        }

        JsonObject StartAttack(Session s, Player me, Player target)
        {
            string id = NewId();
            St.Attacks[id] = new Attack { AttackerId = me.Id, TargetId = target.Id, Expires = Now.AddSeconds(AttackSeconds) };
            s.LastTargetId = target.Id;
            var o = new JsonObject { ["AttackId"] = id, [K.TargetId] = target.Id, ["Expires"] = Time(St.Attacks[id].Expires) };
            if (target.DisplayName != null) o["TargetDisplayName"] = target.DisplayName;
            return o;
        }

        /// <summary>The caller's live attack named by AttackId; error 5006 otherwise.</summary>
        Attack MyAttack(Req r)
        {
            Session s = Sess(r);
            Attack a;
            if (!St.Attacks.TryGetValue(r.Q("AttackId") ?? "", out a) || a.AttackerId != s.PlayerId || PlayerById(a.TargetId) == null) throw Fail(5006);
            return a;
        }

        static void SetStats(Player p, JsonNode body)
        {
            if (body?["UserStatistics"] is JsonObject stats)
            {
                foreach (KeyValuePair<string, JsonNode> kv in stats) p.Stats[kv.Key] = (double)kv.Value;
            }
        }

        static JsonObject ShieldJson(string id, Shield s)
        {
            var o = new JsonObject { ["ShieldId"] = id };
            if (s.Expires != null) o["Expires"] = Time(s.Expires.Value);
            return o;
        }

        class BoardRow
        {
            public string Id;
            public string Name;
            public double Value;
        }

        static BoardRow Row(string id, string name, double value)
        {
            return new BoardRow { Id = id, Name = name ?? "", Value = value };
        }

        /// <summary>Every player is on a board, at 0 where the statistic was never written.</summary>
        List<BoardRow> PlayerRows(string stat)
        {
            return St.Players.Values.Select(p => Row(p.Id, p.DisplayName, Stat(p, stat))).OrderByDescending(x => x.Value).ThenBy(x => x.Id).ToList();
        }

        /// <summary>A clan's value is the sum of its active members' values.</summary>
        List<BoardRow> ClanRows(string stat)
        {
            return St.Clans.Select(c => Row(c.Key, c.Value.Name, ActiveMembers(c.Value).Sum(m => Stat(PlayerById(m.Key) ?? new Player(), stat))))
                .OrderByDescending(x => x.Value).ThenBy(x => x.Id).ToList();
        }

        static int Pos(Req r) { return (int)(r.Body?["Position"] ?? 0); }
        static int Max(Req r) { return (int)(r.Body?["MaxResults"] ?? 50); }

        static JsonObject Board(List<BoardRow> rows, int start, int count, string idKey)
        {
            start = Math.Max(0, start);
            return new JsonObject
            {
                ["Leaderboard"] = Arr(rows.Skip(start).Take(Math.Max(0, count)).Select((x, i) => (JsonNode)new JsonObject
                {
                    ["DisplayName"] = x.Name,
                    [idKey] = x.Id,
                    ["StatValue"] = (long)x.Value,
                    ["Position"] = start + i,
                })),
            };
        }

        static JsonObject Around(List<BoardRow> rows, string id, int count, string idKey)
        {
            int index = rows.FindIndex(x => x.Id == id);
            return index < 0 ? Board(rows, 0, 0, idKey) : Board(rows, index - (count - 1) / 2, count, idKey);
        }
    }
}
