// Stand-in for the game's HTTP server: clans (create, find, details, membership, join and leave) and their admin calls, checked against rank permissions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        const int ClanMaxSize = 50;

        /// <summary>Ranks from highest to lowest, with the permissions the client knows (UberNet.ClanPermissions).</summary>
        static readonly string[][] Ranks =
        {
            new[] { "Leader", "SetRank", "Invite", "Kick", "Ban", "Unban", "ApproveJoinRequest", "RejectJoinRequest", "SetMOTD" },
            new[] { "Officer", "Invite", "Kick", "ApproveJoinRequest", "RejectJoinRequest", "SetMOTD" },
            new[] { "Member" },
        };

        void ClanRoutes()
        {
            On("/clan/create", r =>
            {
                Player me = Login(r);
                string name = (r.B("ClanName") ?? "").Trim();
                if (name.Length == 0 || St.Clans.Values.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))) throw Http(400);
                if (ClanOf(me.Id) != null) throw Http(409);
                var clan = new Clan { Name = name, InviteMode = r.B("InviteMode") ?? "Public" };
                clan.Members[me.Id] = new Member { Rank = Ranks[0][0], State = "Active", Since = ++St.Seq };
                string id = NewId();
                St.Clans[id] = clan;
                return new JsonObject { ["ClanId"] = id };
            });

            On("/clan/membershipinfo", r =>
            {
                Player me = Login(r);
                string who = r.Q(K.Id) ?? me.Id;
                bool activeOnly = string.Equals(r.Q("ActiveOnly"), "True", StringComparison.OrdinalIgnoreCase);
                return new JsonObject
                {
                    ["Membership"] = Arr(St.Clans.Where(c => c.Value.Members.ContainsKey(who) && (!activeOnly || c.Value.Members[who].State == "Active"))
                        .Select(c => (JsonNode)new JsonObject
                        {
                            ["ClanId"] = c.Key,
                            ["ClanName"] = c.Value.Name,
                            ["Rank"] = c.Value.Members[who].Rank,
                            ["Admin"] = IsAdmin(c.Value.Members[who].Rank),
                            ["State"] = c.Value.Members[who].State,
                        })),
                };
            });

            On("/clan/find", r =>
            {
                Login(r);
                string prefix = r.Q("NameStartsWith") ?? "";
                int start = int.Parse(r.Q("StartIndex") ?? "0");
                return new JsonObject
                {
                    ["MaxSize"] = ClanMaxSize,
                    ["Clans"] = Arr(St.Clans.Where(c => c.Value.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(c => c.Value.Name, StringComparer.OrdinalIgnoreCase).Skip(start).Take(50)
                        .Select(c => (JsonNode)new JsonObject { ["ClanId"] = c.Key, ["Size"] = ActiveMembers(c.Value).Count(), ["ClanName"] = c.Value.Name })),
                };
            });

            On("/clan/details", r =>
            {
                Login(r);
                string id = r.Q("ClanId");
                Clan c = ClanById(id);
                var o = new JsonObject
                {
                    ["ClanId"] = id,
                    ["ClanName"] = c.Name,
                    ["Size"] = ActiveMembers(c).Count(),
                    ["MaxSize"] = ClanMaxSize,
                    ["InviteMode"] = c.InviteMode,
                    ["Members"] = Arr(ActiveMembers(c).OrderBy(m => m.Value.Since).Select(m => (JsonNode)new JsonObject
                    {
                        ["MemberId"] = m.Key,
                        ["Rank"] = m.Value.Rank,
                        ["DisplayName"] = PlayerById(m.Key)?.DisplayName ?? "",
                        ["Admin"] = IsAdmin(m.Value.Rank),
                    })),
                    ["Ranks"] = Arr(Ranks.Select(rank => (JsonNode)new JsonObject
                    {
                        ["Name"] = rank[0],
                        ["Permissions"] = Arr(rank.Skip(1).Select(p => (JsonNode)p)),
                    })),
                };
                if (c.Motd != null) o["MOTD"] = c.Motd;
                return o;
            });

            // A public clan, or one that invited the player, takes the player at once; otherwise the request waits for approval.
            On("/clan/requestjoin", r =>
            {
                Player me = Login(r);
                Clan c = ClanById(r.B("ClanId"));
                if (ClanOf(me.Id) != null) throw Http(409);
                Member m;
                c.Members.TryGetValue(me.Id, out m);
                if (m != null && m.State == "Banned") throw Http(403);
                bool admit = c.InviteMode == "Public" || (m != null && m.State == "ClanToUserJoin");
                if (admit && ActiveMembers(c).Count() >= ClanMaxSize) throw Http(409);
                c.Members[me.Id] = new Member { Rank = admit ? Ranks.Last()[0] : "", State = admit ? "Active" : "UserToClanJoin", Since = ++St.Seq };
                return null;
            });

            // The leader leaving (the client disbands: it deletes the clan's node) or the last one out closes the clan. Leaving a pending invite or request declines it.
            On("/clan/leave", r =>
            {
                Player me = Login(r);
                string id = r.B("ClanId");
                Clan c = ClanById(id);
                Member m;
                if (!c.Members.TryGetValue(me.Id, out m) || m.State == "Banned") throw Http(400);
                c.Members.Remove(me.Id);
                if (m.State != "Active") return null;
                if (m.Rank == Ranks[0][0] || !ActiveMembers(c).Any()) St.Clans.Remove(id);
                return null;
            });

            On("/clan/admin/listjoins", r =>
            {
                Clan c = Admin(r, "ApproveJoinRequest");
                return new JsonObject
                {
                    ["Requests"] = Arr(c.Members.Where(m => m.Value.State == "UserToClanJoin").OrderBy(m => m.Value.Since)
                        .Select(m => (JsonNode)new JsonObject { [K.Id] = m.Key, [K.Name] = NameOf(m.Key) })),
                };
            });
            On("/clan/admin/approvejoin", r =>
            {
                Clan c = Admin(r, "ApproveJoinRequest");
                Member m = Target(c, r, "UserToClanJoin");
                if (ActiveMembers(c).Count() >= ClanMaxSize || ClanOf(r.B(K.Id)) != null) throw Http(409);
                m.State = "Active";
                m.Rank = Ranks.Last()[0];
                return null;
            });
            On("/clan/admin/rejectjoin", r => { Clan c = Admin(r, "RejectJoinRequest"); Target(c, r, "UserToClanJoin"); c.Members.Remove(r.B(K.Id)); return null; });
            On("/clan/admin/invite", r =>
            {
                Clan c = Admin(r, "Invite");
                string id = r.B(K.Id);
                if (PlayerById(id) == null) throw Http(404);
                Member m;
                if (c.Members.TryGetValue(id, out m) && m.State != "UserToClanJoin") throw Http(409);
                if (m != null) { m.State = "Active"; m.Rank = Ranks.Last()[0]; }
                else c.Members[id] = new Member { State = "ClanToUserJoin", Since = ++St.Seq };
                return null;
            });
            On("/clan/admin/unban", r => { Clan c = Admin(r, "Unban"); Target(c, r, "Banned"); c.Members.Remove(r.B(K.Id)); return null; });
            On("/clan/admin/setrank", r =>
            {
                Clan c = Admin(r, "SetRank");
                string rank = r.B("Rank");
                if (!Ranks.Any(x => x[0] == rank)) throw Http(400);
                Target(c, r, "Active").Rank = rank;
                return null;
            });
            On("/clan/admin/kick", r => { Clan c = Admin(r, "Kick"); Outranked(r, c); c.Members.Remove(r.B(K.Id)); return null; });
            On("/clan/admin/ban", r => { Clan c = Admin(r, "Ban"); Outranked(r, c).State = "Banned"; return null; });
            On("/clan/admin/setmotd", r => { Admin(r, "SetMOTD").Motd = r.B("MOTD"); return null; });
            On("/clan/admin/banlist", r =>
            {
                Clan c = Admin(r, "Unban");
                return new JsonObject
                {
                    ["Banlist"] = Arr(c.Members.Where(m => m.Value.State == "Banned").Select(m =>
                    {
                        Player p = PlayerById(m.Key);
                        var o = new JsonObject { [K.Id] = m.Key };
                        if (p?.UserName != null) o[K.Name] = p.UserName;
                        if (p?.DisplayName != null) o["TitleDisplayName"] = p.DisplayName;
                        return (JsonNode)o;
                    })),
                };
            });
        }

        Clan ClanById(string id)
        {
            Clan c;
            if (id == null || !St.Clans.TryGetValue(id, out c)) throw Http(404);
            return c;
        }

        static IEnumerable<KeyValuePair<string, Member>> ActiveMembers(Clan c)
        {
            return c.Members.Where(m => m.Value.State == "Active");
        }

        Clan ClanOf(string playerId)
        {
            return St.Clans.Values.FirstOrDefault(c => c.Members.TryGetValue(playerId, out Member m) && m.State == "Active");
        }

        static bool IsAdmin(string rank)
        {
            return Ranks.Any(x => x[0] == rank && x.Length > 1);
        }

        static int RankIndex(string rank)
        {
            int i = Array.FindIndex(Ranks, x => x[0] == rank);
            return i < 0 ? Ranks.Length : i;
        }

        string NameOf(string id)
        {
            Player p = PlayerById(id);
            return p?.DisplayName ?? p?.UserName ?? "";
        }

        /// <summary>The clan named by ClanId (body or query) when the caller is an active member whose rank has the permission; 403 otherwise.</summary>
        Clan Admin(Req r, string permission)
        {
            Player me = Login(r);
            Clan c = ClanById(r.B("ClanId") ?? r.Q("ClanId"));
            Member m;
            if (!c.Members.TryGetValue(me.Id, out m) || m.State != "Active" || !Ranks.Any(x => x[0] == m.Rank && x.Skip(1).Contains(permission))) throw Http(403);
            return c;
        }

        /// <summary>The member named by the body's id, who must be in the given state; 400 otherwise.</summary>
        static Member Target(Clan c, Req r, string state)
        {
            Member m;
            if (!c.Members.TryGetValue(r.B(K.Id) ?? "", out m) || m.State != state) throw Http(400);
            return m;
        }

        /// <summary>An active member ranked below the caller (kick and ban go downwards only).</summary>
        Member Outranked(Req r, Clan c)
        {
            Member m = Target(c, r, "Active");
            if (RankIndex(m.Rank) <= RankIndex(c.Members[Login(r).Id].Rank)) throw Http(403);
            return m;
        }
    }
}
