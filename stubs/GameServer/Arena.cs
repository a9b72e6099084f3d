// Stand-in for the game's server: the arena, limited-time events, challenges and achievements.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        const int HuntingBattle = 5, PracticeBattle = 8, ChallengeBattle = 9;

        int Stamina()
        {
            return Refill("stamina", "last_stam_update_time", 300);
        }

        JsonNode Opponent { get { return State["arena_opponents"][(int)State["arena_opponent"]]; } }

        JsonObject getHuntingTargets(Call call)
        {
            return new JsonObject { ["hunting_targets"] = new JsonArray(Opponent.DeepClone()) };
        }

        /// <summary>The next rival of the pool, for the current one's refresh cost in gold.</summary>
        JsonObject refreshHuntingTargets(Call call)
        {
            if (!Pay("money", (int)Opponent["refresh_cost"])) return Fail("Not enough gold");
            State["arena_opponent"] = ((int)State["arena_opponent"] + 1) % State["arena_opponents"].AsArray().Count;
            JsonObject reply = getHuntingTargets(call);
            reply["new_rival"] = Opponent["user_id"].DeepClone();
            reply["user_data"] = Copy("user_data");
            return reply;
        }

        /// <summary>A battle against the current rival, for one stamina.</summary>
        JsonObject startHuntingBattle(Call call)
        {
            if (call.Int("target_user_id") != (int)Opponent["user_id"]) return Fail("This rival is no longer available");
            int stamina = Stamina();
            if (stamina < 1) return Fail("Not enough stamina");
            State["user_data"]["stamina"] = stamina - 1;
            return NewBattle(new JsonObject { ["battle_type"] = HuntingBattle }, new JsonObject { ["enemy_id"] = Opponent["user_id"].DeepClone() }, Opponent);
        }

        /// <summary>A battle against a known player that costs nothing and gives nothing.</summary>
        JsonObject startPracticeBattle(Call call)
        {
            JsonNode target = Find(State["arena_opponents"], "user_id", call.Int("target_user_id"));
            return target == null ? Fail("Unknown player") : NewBattle(new JsonObject { ["battle_type"] = PracticeBattle }, new JsonObject { ["enemy_id"] = target["user_id"].DeepClone() }, target);
        }

        /// <summary>
        /// The rival's gold_reward in gold and its points_reward in the pvp_data points (raising the
        /// level to the rank they reach), or in its rating once the player's level is a platinum
        /// rank; a win more.
        /// </summary>
        string[] ArenaWon(int rivalId, JsonObject rewards)
        {
            JsonNode rival = Find(State["arena_opponents"], "user_id", rivalId), pvp = State["pvp_data"];
            bool platinum = (bool?)Find(State["pvp_ranks"], "id", N(pvp["level"]))?["platinum"] == true;
            int points = N(rival["points_reward"]);
            pvp[platinum ? "rating" : "points"] = N(pvp[platinum ? "rating" : "points"]) + points;
            if (!platinum)
            {
                pvp["level"] = RankLevel(N(pvp["points"]));
                pvp["next_level_points"] = N(Find(State["pvp_ranks"], "id", N(pvp["level"]))["points"]);
            }
            pvp["win_count"] = N(pvp["win_count"]) + 1;
            rewards["gold"] = rival["gold_reward"].DeepClone();
            rewards[platinum ? "rating_change" : "points"] = points;
            Give(0, N(rival["gold_reward"]), 0);
            return new[] { "user_data", "pvp_data" };
        }

        /// <summary>The arena level (pvp_ranks id) whose points these points have not yet reached; the last one past them all.</summary>
        int RankLevel(long points)
        {
            JsonNode[] ranks = State["pvp_ranks"].AsArray().OrderBy(r => N(r["id"])).ToArray();
            return N((ranks.FirstOrDefault(r => N(r["points"]) > points) ?? ranks.Last())["id"]);
        }

        /// <summary>
        /// The arena's global rankings by rating; an event's by its points; the guild war event's by
        /// the points of both sides' leaders.
        /// </summary>
        JsonObject getRankings(Call call)
        {
            JsonNode user = State["user_data"], war = State["guild_war_event_data"], match = State["guild_war_current_match"];
            int index = call.Int("ranking_index");
            if (call.Str("ranking_id").StartsWith("event_guild"))
                return GuildEventRankings(call.Str("ranking_id"), index);
            if (call.Str("ranking_id") == "pvpGlobal")
                return Rankings("rating", State["arena_opponents"].AsArray().Select(o => (o["user_id"], o["name"], (int)o["pvp_rating"]))
                    .Append((user["user_id"], user["name"], (int)State["pvp_data"]["rating"])), 0);
            if (call.Str("ranking_id") == "event" && Event(index, 0) == null && N(war?["id"]) == index)
                return Rankings("pvp_points", new[] { "us_leaders", "them_leaders" }.SelectMany(side => match[side].AsArray()).Where(l => N(l["user_id"]) != MyId)
                    .Select(l => (l["user_id"], l["name"], N(l["rating"]))).Append((user["user_id"], user["name"], N(war["points"]))), index);
            JsonNode ev = Event(index, 0);
            if (call.Str("ranking_id") != "event" || ev == null) return Fail("No such rankings");
            return Rankings("pvp_points", EventRows(ev), index);
        }

        /// <summary>Each event with rankings has the player's rank in them (after those with as many points).</summary>
        void RankEvents()
        {
            foreach (JsonNode ev in State["active_events"]?.AsArray().Where(e => e["rankings"] != null) ?? Enumerable.Empty<JsonNode>())
                ev["rank"] = 1 + ev["rankings"].AsArray().Count(o => N(o["points"]) >= N(ev["points"]));
        }

        /// <summary>An event's ranking rows: the others', then the player's.</summary>
        IEnumerable<(JsonNode id, JsonNode name, int score)> EventRows(JsonNode ev)
        {
            return ev["rankings"].AsArray().Select(o => (o["user_id"], o["name"], (int)o["points"])).Append((User["user_id"], User["name"], (int)ev["points"]));
        }

        /// <summary>The rows by score, highest first, each with its rank, the score as the stat it shows and the arena level the score reaches.</summary>
        JsonObject Rankings(string scoreKey, IEnumerable<(JsonNode id, JsonNode name, int score)> rows, int index)
        {
            JsonArray data = new JsonArray();
            foreach (var row in rows.OrderByDescending(r => r.score))
                data.Add(new JsonObject { ["user_id"] = row.id.DeepClone(), ["name"] = row.name.DeepClone(), ["rank"] = data.Count + 1, [scoreKey] = row.score,
                    ["stat"] = row.score.ToString(), ["level"] = RankLevel(row.score) });
            return new JsonObject
            {
                ["rankings"] = new JsonObject { ["next_update_time"] = Now + 300, ["data"] = data },
                ["request"] = new JsonObject { ["ranking_index"] = index },
            };
        }

        /// <summary>The active event with this id, or its previous cycle when cycle names that one.</summary>
        JsonNode Event(int id, int cycle)
        {
            JsonNode ev = Find(State["active_events"], "id", id);
            if (ev == null || cycle == 0 || (int?)ev["cycle"] == cycle) return ev;
            return (int?)ev["previous_event"]?["cycle"] == cycle ? ev["previous_event"] : null;
        }

        /// <summary>The end of the event's scoring; its end_time closes the claims.</summary>
        static long TrackingEnd(JsonNode ev)
        {
            return (long?)ev["tracking_end_time"] ?? (long)ev["end_time"];
        }

        /// <summary>Whether the event's points and rank meet a reward tier's requirement.</summary>
        static bool Reached(JsonNode ev, JsonNode tier)
        {
            int minRank = (int?)tier["req"]?["min_rank"] ?? 0, rank = (int?)ev["rank"] ?? 0;
            return (int)ev["points"] >= ((int?)tier["req"]?["min_points"] ?? 0) && (minRank == 0 || (rank > 0 && rank <= minRank));
        }

        /// <summary>Every milestone of the event (or cycle) reached and not yet claimed.</summary>
        JsonObject claimMilestoneRewards(Call call)
        {
            JsonNode ev = Event(call.Int("event_id"), call.Int("cycle"));
            if (ev == null || (long)ev["end_time"] < Now) return Fail("This event is over");
            JsonObject rewards = new JsonObject();
            foreach (JsonNode milestone in ev["milestone_reward"].AsArray().Where(m => (bool?)m["is_claimed"] != true && Reached(ev, m)))
            {
                milestone["is_claimed"] = true;
                AddReward(rewards, milestone);
            }
            return rewards.Count == 0 ? Fail("No rewards to claim") : Claimed(rewards);
        }

        /// <summary>The best reward tier of the event (or cycle), once its scoring has ended.</summary>
        JsonObject claimEventRewards(Call call)
        {
            JsonNode ev = Event(call.Int("event_id"), call.Int("cycle"));
            if (ev == null || (long)ev["end_time"] < Now) return Fail("This event is over");
            if (Now < TrackingEnd(ev) + ((long?)ev["claim_delay"] ?? 0)) return Fail("Rewards can be claimed once the event ends");
            if ((bool?)ev["has_claimed"] == true) return Fail("Rewards already claimed");
            JsonNode tier = ev["event_reward"].AsArray().OrderBy(t => (int)t["tier"]).FirstOrDefault(t => Reached(ev, t));
            if (tier == null) return Fail("No rewards to claim");
            ev["has_claimed"] = true;
            JsonObject rewards = new JsonObject();
            AddReward(rewards, tier);
            return Claimed(rewards);
        }

        static void AddReward(JsonObject rewards, JsonNode reward)
        {
            foreach (string key in new[] { "gold", "hc" })
                if (reward[key] != null) rewards[key] = ((int?)rewards[key] ?? 0) + (int)reward[key];
        }

        JsonObject Claimed(JsonObject rewards)
        {
            Give(N(rewards["hc"]), N(rewards["gold"]), 0);
            JsonObject reply = Reply("active_events", "user_data");
            reply["rewards"] = rewards;
            return reply;
        }

        JsonNode Challenge(int id)
        {
            return State["active_events"].AsArray().FirstOrDefault(e => (int?)e["challenge_data"]?["id"] == id);
        }

        /// <summary>A battle against the challenge's boss, for the challenge's battle cost in its energy.</summary>
        JsonObject startChallenge(Call call)
        {
            JsonNode ev = Challenge(call.Int("challenge_id"));
            if (ev == null || (long)ev["start_time"] > Now || TrackingEnd(ev) < Now) return Fail("This challenge is not running");
            JsonNode challenge = ev["challenge_data"], energy = challenge["energy"];
            if ((int)energy["current_value"] < (int)energy["battle_cost"]) return Fail("Not enough " + energy["display_name"]);
            energy["current_value"] = (int)energy["current_value"] - (int)energy["battle_cost"];
            energy["last_recharge_time"] = Now;
            JsonObject reply = NewBattle(new JsonObject { ["battle_type"] = ChallengeBattle, ["extra_battle_id"] = challenge["id"].DeepClone() }, new JsonObject(), challenge);
            reply["active_events"] = Copy("active_events");
            return reply;
        }

        /// <summary>The challenge's win_points in its event's points and its reward item (reward_item_amount, else one).</summary>
        string[] ChallengeWon(int id, JsonObject rewards)
        {
            JsonNode ev = Challenge(id), challenge = ev["challenge_data"];
            int points = (int?)challenge["battle_reward"]?["win_points"] ?? 1, item = (int?)challenge["reward_item_id"] ?? 0, amount = (int?)challenge["reward_item_amount"] ?? 1;
            ev["points"] = (int)ev["points"] + points;
            RankEvents();
            rewards["event"] = new JsonObject { ["event_id"] = ev["id"].DeepClone(), ["num"] = points };
            if (item > 0)
            {
                AddItem(item, amount);
                rewards["item"] = new JsonArray(new JsonObject { ["id"] = item, ["number"] = amount });
            }
            return new[] { "active_events", "user_items" };
        }

        /// <summary>Fills the challenge's energy for its recharge cost in gems.</summary>
        JsonObject refillChallengeEnergy(Call call)
        {
            JsonNode ev = Challenge(call.Int("challenge_id"));
            if (ev == null) return Fail("This challenge is not running");
            JsonNode energy = ev["challenge_data"]["energy"];
            if (!Pay("tokens", (int)energy["recharge_cost"])) return Fail("Not enough gems");
            energy["current_value"] = energy["max_value"].DeepClone();
            return Reply("active_events", "user_data");
        }

        /// <summary>A challenge reward of the store (item types 11-19), paid in the item its cost names.</summary>
        JsonObject buyChallengeReward(Call call)
        {
            JsonNode item = Find(State["store_items"], "id", call.Int("challenge_reward_id"));
            if (item == null || N(item["item_type"]) is < 11 or > 19) return Fail("No such reward");
            JsonNode owned = Find(State["user_items"], "id", N(item["cost"]["item"]));
            if (owned == null || (int)owned["number"] < (int)item["cost"]["num"]) return Fail("Not enough tickets");
            owned["number"] = (int)owned["number"] - (int)item["cost"]["num"];
            Give(N(item["hc"]), N(item["gold"]), 0);
            JsonObject reply = Reply("user_items", "user_data");
            reply["new_sc"] = N(item["gold"]);
            reply["new_hc"] = N(item["hc"]);
            return reply;
        }

        /// <summary>Gives a finished quest's rewards and moves it to the completed ones.</summary>
        JsonObject completeAchievement(Call call)
        {
            JsonArray quests = State["user_achievements"].AsArray();
            JsonNode quest = Find(quests, "id", call.Int("achievement_id"));
            if (quest == null || (int?)quest["status"] != 1) return Fail("This quest is not finished");
            quests.Remove(quest);
            quest["status"] = 2;
            State["completed_achievements"].AsArray().Add(quest);
            Give(N(quest["rewards"]["hc"]), N(quest["rewards"]["gold"]), 0);
            JsonObject reply = Reply("user_achievements", "completed_achievements", "user_data");
            reply["rewards"] = quest["rewards"].DeepClone();
            return reply;
        }
    }
}
