// Stand-in for the game's server: the guild, guild war and guild siege calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        const int Officer = 5, Leader = 10, GuildWarBattle = 10, GuildSiegeBattle = 11;
        const string NoGuild = "You are not in a guild.", NotAllowed = "Your guild role does not allow this.", InGuild = "You are already in a guild.";

        int MyId { get { return N(User["user_id"]); } }

        /// <summary>The player's guild (state "faction"), or null; the other guilds are in "guild_list".</summary>
        JsonObject MyGuild { get { return L(State["faction"]["faction_id"]) > 0 ? State["faction"].AsObject() : null; } }

        JsonArray OtherGuilds { get { return State["guild_list"].AsArray(); } }

        IEnumerable<JsonObject> Guilds { get { return OtherGuilds.Select(g => g.AsObject()).Prepend(MyGuild).Where(g => g != null); } }

        JsonObject Guild(int id) { return Guilds.FirstOrDefault(g => L(g["faction_id"]) == id); }

        static void DropUser(JsonNode list, long userId) { list?.AsArray().Remove(Find(list, "user_id", userId)); }

        JsonObject GuildMember(int userId) { return Find(MyGuild?["members"], "user_id", userId); }

        /// <summary>The player's role in their guild; -1 without one.</summary>
        int MyRole { get { JsonObject me = GuildMember(MyId); return me == null ? -1 : N(me["member_role"]); } }

        void GuildLog(int type, JsonObject target)
        {
            JsonArray feed = MyGuild["feed"].AsArray();
            feed.Add(new JsonObject { ["faction_id"] = MyGuild["faction_id"].DeepClone(), ["activity_id"] = feed.Count + 1, ["time"] = Now, ["type"] = type,
                ["user_id"] = MyId, ["user_name"] = User["name"].DeepClone(), ["target_user_id"] = target["user_id"].DeepClone(),
                ["target_user_name"] = target["name"].DeepClone(), ["member_role"] = target["member_role"].DeepClone() });
        }

        JsonObject EnterGuild(JsonObject guild, int role)
        {
            JsonArray members = guild["members"].AsArray();
            OtherGuilds.Remove(guild);
            DropUser(guild["invites"], MyId);
            State["faction_invites"].AsArray().Remove(Find(State["faction_invites"], "faction_id", L(guild["faction_id"])));
            members.Add(new JsonObject { ["user_id"] = MyId, ["name"] = User["name"].DeepClone(), ["level"] = User["level"].DeepClone(), ["member_role"] = role });
            guild["num_members"] = members.Count;
            State["faction"] = guild;
            GuildLog(1, GuildMember(MyId));
            return Reply("faction", "faction_invites");
        }

        JsonObject createGuild(Call call)
        {
            if (MyGuild != null) return Fail(InGuild);
            if (L(User["level"]) < L(State["guild_level_req"])) return Fail("Your level is too low to create a guild.");
            if (!Pay("money", N(State["guild_cost"]))) return Fail("Not enough coins to create a guild.");
            JsonObject guild = new JsonObject { ["faction_id"] = Guilds.Max(g => L(g["faction_id"])) + 1, ["leader_id"] = MyId, ["name"] = call.Str("guild_name"),
                ["members"] = new JsonArray(), ["invites"] = new JsonArray(), ["feed"] = new JsonArray() };
            JsonObject reply = EnterGuild(guild, Leader);
            reply["user_data"] = Copy("user_data");
            return reply;
        }

        JsonObject updateGuild(Call call)
        {
            return Reply("faction", "faction_invites");
        }

        JsonObject setGuildSettings(Call call)
        {
            if (MyRole != Leader) return Fail(NotAllowed);
            MyGuild["name"] = call.Str("name");
            MyGuild["recruitment_status"] = call.Int("recruitment_status");
            MyGuild["min_rating"] = call.Int("min_rating");
            MyGuild["message"] = call.Str("text");
            MyGuild["guild_icon"] = call.Int("icon_id");
            return Reply("faction", "faction_invites");
        }

        /// <summary>An open guild takes anyone; an invite-only one the players it invited.</summary>
        JsonObject joinGuild(Call call)
        {
            JsonObject guild = Guild(call.Int("faction_id"));
            if (MyGuild != null) return Fail(InGuild);
            bool invited = guild != null && L(guild["recruitment_status"]) == 1 && Find(guild["invites"], "user_id", MyId) != null;
            if (guild == null || L(guild["recruitment_status"]) != 0 && !invited) return Fail("This guild is not open to join.");
            return EnterGuild(guild, 0);
        }

        JsonObject acceptGuildInvite(Call call)
        {
            JsonObject guild = Guild(call.Int("faction_id"));
            JsonArray invites = State["faction_invites"].AsArray();
            JsonNode invite = Find(invites, "faction_id", call.Int("faction_id"));
            if (MyGuild != null) return Fail(InGuild);
            if (invite == null || guild == null) return Fail("This invite is no longer valid.");
            return EnterGuild(guild, 0);
        }

        JsonObject rejectGuildInvite(Call call)
        {
            JsonArray invites = State["faction_invites"].AsArray();
            JsonNode invite = Find(invites, "faction_id", call.Int("faction_id"));
            if (invite == null) return Fail("This invite is no longer valid.");
            invites.Remove(invite);
            DropUser(Guild(call.Int("faction_id"))?["invites"], MyId);
            return Reply("faction", "faction_invites");
        }

        /// <summary>A leader may leave only as the last member; a guild left empty is gone.</summary>
        JsonObject leaveGuild(Call call)
        {
            JsonObject guild = MyGuild, me = GuildMember(MyId);
            if (guild == null) return Fail(NoGuild);
            JsonArray members = guild["members"].AsArray();
            if (MyRole == Leader && members.Count > 1) return Fail("You must promote another leader before leaving this guild.");
            GuildLog(3, me);
            members.Remove(me);
            guild["num_members"] = members.Count;
            State["faction"] = new JsonObject { ["faction_id"] = 0 };
            if (members.Count > 0) OtherGuilds.Add(guild);
            return Reply("faction", "faction_invites");
        }

        /// <summary>The member a call names, when the player's role may act on theirs; else null.</summary>
        JsonObject GuildTarget(Call call, Func<int, int, bool> allowed)
        {
            JsonObject target = GuildMember(call.Int("target_user_id"));
            return target != null && allowed(MyRole, N(target["member_role"])) ? target : null;
        }

        JsonObject SetGuildRole(JsonObject target, int role, int type)
        {
            if (target == null) return Fail(NotAllowed);
            target["member_role"] = role;
            GuildLog(type, target);
            return Reply("faction", "faction_invites");
        }

        JsonObject promoteMember(Call call)
        {
            return SetGuildRole(GuildTarget(call, (me, them) => me >= Officer && them == 0), Officer, 4);
        }

        JsonObject demoteMember(Call call)
        {
            return SetGuildRole(GuildTarget(call, (me, them) => me == Leader && them == Officer), 0, 5);
        }

        /// <summary>The leader hands over the lead and becomes an officer.</summary>
        JsonObject assignGuildLeader(Call call)
        {
            JsonObject target = GuildTarget(call, (me, them) => me == Leader && them < Leader);
            if (target != null)
            {
                GuildMember(MyId)["member_role"] = Officer;
                MyGuild["leader_id"] = target["user_id"].DeepClone();
            }
            return SetGuildRole(target, Leader, 4);
        }

        JsonObject kickGuildMember(Call call)
        {
            JsonObject target = GuildTarget(call, (me, them) => me >= Officer && them < me);
            if (target == null) return Fail(NotAllowed);
            GuildLog(2, target);
            MyGuild["members"].AsArray().Remove(target);
            MyGuild["num_members"] = MyGuild["members"].AsArray().Count;
            return Reply("faction", "faction_invites");
        }

        JsonObject sendGuildInvite(Call call)
        {
            int target = call.Int("target_user_id");
            if (MyRole < Officer) return Fail(NotAllowed);
            if (GuildMember(target) != null || Find(MyGuild["invites"], "user_id", target) != null) return Fail("That player is already in or invited to your guild.");
            MyGuild["invites"].AsArray().Add(new JsonObject { ["user_id"] = target, ["name"] = "Player " + target });
            return Reply("faction", "faction_invites");
        }

        JsonObject revokeGuildInvite(Call call)
        {
            JsonObject invite = Find(MyGuild?["invites"], "user_id", call.Int("target_user_id"));
            if (MyRole < Officer || invite == null) return Fail(NotAllowed);
            MyGuild["invites"].AsArray().Remove(invite);
            return Reply("faction", "faction_invites");
        }

        JsonObject revokeAllGuildInvites(Call call)
        {
            if (MyRole < Officer) return Fail(NotAllowed);
            MyGuild["invites"] = new JsonArray();
            return Reply("faction", "faction_invites");
        }

        JsonObject getGuildFeed(Call call)
        {
            if (MyGuild == null) return Fail(NoGuild);
            return new JsonObject { ["guild_feed"] = MyGuild["feed"].DeepClone() };
        }

        JsonArray GuildList(Func<JsonObject, bool> which)
        {
            return new JsonArray(Guilds.Where(which).OrderByDescending(g => L(g["total_rating"])).Select(g => g.DeepClone()).ToArray());
        }

        JsonObject getRecruitingGuilds(Call call)
        {
            return new JsonObject { ["recruiting_guilds"] = GuildList(g => g != MyGuild && L(g["recruitment_status"]) != 2) };
        }

        JsonObject searchGuildName(Call call)
        {
            return new JsonObject { ["guilds"] = GuildList(g => ((string)g["name"]).Contains(call.Str("name"), StringComparison.OrdinalIgnoreCase)) };
        }

        JsonObject getTopGuilds(Call call)
        {
            return new JsonObject { ["guilds"] = GuildList(g => true) };
        }

        JsonObject getGuildInfo(Call call)
        {
            JsonObject guild = Guild(call.Int("faction_id"));
            if (guild == null) return Fail("Guild not found.");
            return new JsonObject { ["guild_info"] = guild.DeepClone() };
        }

        JsonObject getNewCharacterToken(Call call)
        {
            State["character_token"] = Guid.NewGuid().ToString("N");
            return new JsonObject { ["character_token"] = Copy("character_token") };
        }

        /// <summary>A battle against a member of another guild (their commander and deck).</summary>
        JsonObject GuildBattle(int type, JsonNode enemy, JsonNode guild, JsonNode icon)
        {
            return NewBattle(new JsonObject { ["battle_type"] = type }, new JsonObject { ["enemy_guild_name"] = guild.DeepClone(), ["enemy_guild_icon"] = icon.DeepClone() }, enemy);
        }

        JsonObject getGuildWarStatus(Call call)
        {
            return Reply("guild_war_active", "guild_war_next_start", "guild_war_event_data", "guild_war_current_match", "guild_war_matches");
        }

        /// <summary>A fight spends a point of the war's energy and starts a battle against the opponent guild.</summary>
        JsonObject fightGuildWar(Call call)
        {
            JsonNode war = State["guild_war_event_data"], energy = war["energy"], match = State["guild_war_current_match"];
            if (MyGuild == null) return Fail(NoGuild);
            if (!(bool)State["guild_war_active"] || L(war["tracking_end_time"]) < Now) return Fail("No Guild Rumble is running.");
            if (L(energy["current_value"]) == 0) return Fail("Energy refreshes with each match.");
            energy["current_value"] = L(energy["current_value"]) - 1;
            JsonObject reply = GuildBattle(GuildWarBattle, match["them_leaders"][0], match["them_name"], match["them_icon"]);
            foreach (var part in getGuildWarStatus(call))
                reply[part.Key] = part.Value?.DeepClone();
            return reply;
        }

        /// <summary>A win is a kill: a point for the player and the guild in the war, the match and the guild's war points.</summary>
        string[] GuildWarWon(JsonObject rewards)
        {
            JsonNode war = State["guild_war_event_data"], match = State["guild_war_current_match"], me = Find(match["us_leaders"], "user_id", MyId);
            foreach (var (holder, key) in new[] { (war, "points"), (war, "personal_points"), (war, "guild_points"), (match, "us_kills"), (MyGuild, "war_points"), (me, "rating") })
                if (holder != null) holder[key] = L(holder[key]) + 1;
            rewards["guild_war_points"] = 1;
            return new[] { "guild_war_event_data", "guild_war_current_match", "faction" };
        }

        /// <summary>
        /// Rows ranked by their score (under scoreKey), highest first, or kept in order as a log is
        /// (no scoreKey; the score is its rating); each with its rank, the score as the stat it shows
        /// and the arena level the score reaches.
        /// </summary>
        JsonObject GuildRankings(JsonNode name, IEnumerable<JsonNode> rows, string scoreKey = "rating")
        {
            JsonArray data = new JsonArray((scoreKey == null ? rows : rows.OrderByDescending(r => L(r[scoreKey]))).Select(r => r.DeepClone()).ToArray());
            for (int i = 0; i < data.Count; i++)
            {
                long score = L(data[i][scoreKey ?? "rating"]);
                data[i]["rank"] = i + 1;
                data[i]["stat"] = score.ToString();
                data[i]["level"] = RankLevel(score);
            }
            return new JsonObject { ["rankings"] = new JsonObject { ["name"] = name?.DeepClone(), ["note"] = "", ["data"] = data } };
        }

        static JsonObject GuildRow(JsonNode name, JsonNode guild, JsonNode icon, JsonNode points)
        {
            return new JsonObject { ["name"] = name?.DeepClone(), ["faction_id"] = guild?.DeepClone(), ["icon"] = icon?.DeepClone(), ["rating"] = points?.DeepClone() };
        }

        /// <summary>
        /// The guild rankings: a war's or siege's current match (index 0 the player's guild, 1 the
        /// opponent's), the war's past matches and the siege's guilds (2), a war event's guilds.
        /// </summary>
        JsonObject GuildEventRankings(string id, int index)
        {
            JsonNode match = State["guild_war_current_match"], siege = State["guild_siege_status"];
            string side = index == 0 ? "us_" : "them_";
            if (id == "event_guild_war" && index < 2)
                return GuildRankings(match[side + "name"], match[side + "leaders"].AsArray());
            if (id == "event_guild_war")
                return GuildRankings("History", State["guild_war_matches"].AsArray().Select(m => GuildRow(m["them_name"], null, m["them_icon"], m["us_kills"])), null);
            if (id == "event_guild")
                return GuildRankings(State["guild_war_event_data"]["name"], Guilds.Select(g => GuildRow(g["name"], g["faction_id"], g["guild_icon"], g["war_points"])));
            if (id == "event_guild_siege" && index == 0)
                return GuildRankings(MyGuild?["name"], MyGuild?["members"].AsArray() ?? new JsonArray(), "siege_points");
            if (id == "event_guild_siege" && index == 1)
                return GuildRankings(siege["enemy_faction_name"], siege["enemy_locations"].AsArray().SelectMany(l => l["users"].AsArray()), "siege_points");
            if (id == "event_guild_siege")
                return GuildRankings("Guild Siege", new[] { GuildRow(MyGuild?["name"], MyGuild?["faction_id"], MyGuild?["guild_icon"], siege["points"]),
                    GuildRow(siege["enemy_faction_name"], siege["enemy_faction_id"], siege["enemy_faction_icon"], siege["enemy_points"]) });
            return Fail("Unknown ranking " + id);
        }

        JsonObject Siege { get { return State["guild_siege_status"].AsObject(); } }

        /// <summary>The running siege's phase from its event (type 9) in active_events: optIn, prep or battle; null when none runs.</summary>
        string SiegePhase()
        {
            JsonNode e = Find(State["active_events"], "type", 9);
            if (e == null || L(e["tracking_end_time"] ?? e["end_time"]) < Now) return null;
            return L(e["opt_in_end_time"]) >= Now ? "optIn" : L(e["prep_end_time"]) >= Now ? "prep" : "battle";
        }

        /// <summary>Leaders and officers opt in while the siege is open; the guild takes the first five islands.</summary>
        JsonObject joinGuildSiege(Call call)
        {
            JsonArray locations = Siege["locations"].AsArray();
            if (MyGuild == null) return Fail(NoGuild);
            if (MyRole < Officer) return Fail(NotAllowed);
            if (SiegePhase() != "optIn" || locations.Count > 0) return Fail("The guild siege is not open to join.");
            foreach (JsonNode island in Siege["available_locations"].AsArray().Take(5))
                locations.Add(new JsonObject { ["faction_id"] = MyGuild["faction_id"].DeepClone(), ["slot_id"] = locations.Count + 1, ["location_id"] = island["id"].DeepClone(),
                    ["hp"] = 100, ["max_hp"] = 100, ["data"] = island.DeepClone(), ["users"] = new JsonArray() });
            return Reply("guild_siege_status");
        }

        JsonObject getGuildSiegeStatus(Call call)
        {
            return Reply("guild_siege_status");
        }

        /// <summary>Places an island (location_id) on each slot; officers only, before the battle.</summary>
        JsonObject selectGuildSiegeLocation(Call call)
        {
            JsonArray slots = JsonNode.Parse(call.Str("slot_id")).AsArray(), ids = JsonNode.Parse(call.Str("location_id")).AsArray();
            if (MyRole < Officer) return Fail(NotAllowed);
            if (Siege["locations"].AsArray().Count == 0 || SiegePhase() == null || SiegePhase() == "battle") return Fail("Islands can't be changed now.");
            for (int i = 0; i < slots.Count; i++)
            {
                JsonNode location = Find(Siege["locations"], "slot_id", L(slots[i])), island = Find(Siege["available_locations"], "id", L(ids[i]));
                location["location_id"] = island["id"].DeepClone();
                location["data"] = island.DeepClone();
            }
            return Reply("guild_siege_status");
        }

        /// <summary>The player defends one of the guild's islands, leaving any other.</summary>
        JsonObject selectUserGuildSiegeLocation(Call call)
        {
            JsonNode location = Find(Siege["locations"], "slot_id", call.Int("slot_id"));
            if (location == null || GuildMember(MyId) == null || SiegePhase() == null) return Fail("Your guild holds no such island.");
            foreach (JsonNode l in Siege["locations"].AsArray())
                DropUser(l["users"], MyId);
            JsonNode defender = GuildMember(MyId).DeepClone();
            defender["commander_id"] = ActiveDeck["commander"]["hero_id"].DeepClone();
            location["users"].AsArray().Add(defender);
            return Reply("guild_siege_status");
        }

        JsonObject setGuildSiegeDefenseDeck(Call call)
        {
            if (Find(State["user_decks"], "deck_id", call.Int("deck_id")) == null) return Fail("No such deck.");
            Siege["defense_deck_id"] = call.Int("deck_id");
            return Reply("guild_siege_status");
        }

        /// <summary>An attack on a defended enemy island during the battle phase, while attacks are left.</summary>
        JsonObject fightGuildSiege(Call call)
        {
            JsonNode target = Find(Siege["enemy_locations"], "slot_id", call.Int("slot_id"));
            if (MyGuild == null) return Fail(NoGuild);
            if (SiegePhase() != "battle" || Siege["locations"].AsArray().Count == 0) return Fail("Your guild is not in a siege battle.");
            if (L(Siege["num_attacks"]) == 0) return Fail("No attacks left.");
            if (target == null || target["users"].AsArray().Count == 0) return Fail("That island has no defenders.");
            Siege["num_attacks"] = L(Siege["num_attacks"]) - 1;
            JsonObject reply = GuildBattle(GuildSiegeBattle, target["users"][0], Siege["enemy_faction_name"], Siege["enemy_faction_icon"]);
            reply["guild_siege_status"] = Copy("guild_siege_status");
            return reply;
        }

        /// <summary>A win is a point for the guild in the siege and for the player among its members.</summary>
        string[] GuildSiegeWon(JsonObject rewards)
        {
            Siege["points"] = L(Siege["points"]) + 1;
            GuildMember(MyId)["siege_points"] = L(GuildMember(MyId)["siege_points"]) + 1;
            return new[] { "guild_siege_status" };
        }

        JsonObject getGuildSiegeHistory(Call call)
        {
            return new JsonObject { ["guild_siege_history"] = Copy("guild_siege_history") };
        }
    }
}
