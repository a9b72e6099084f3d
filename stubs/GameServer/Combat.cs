// Stand-in for the game's server: every battle (missions, arena, challenges, guild war and siege), played out from the game data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServer
{
    /// <summary>
    /// Every battle (a mission's, the arena's, a challenge's, the guild war's and siege's) is a
    /// plain simulation kept in the state as "active_battle_data", in the shape the game resumes
    /// from. The player attacks on odd turns, the enemy on even ones. The player draws three
    /// cards on turn 1 and one on each later turn and plays one card a turn, or a researched
    /// combo of a hand card with another hand card (playCard) or with a card of the board
    /// (playBattlefieldCard); with an empty hand the turn passes. The enemy plays the next card
    /// of its deck. From the turn after it is played, each card of the side whose turn it is hits
    /// the living enemy card in its board slot, else the enemy commander, for its attack. The
    /// side whose commander falls loses; the player also loses by forfeit or when turn 50 ends.
    /// A victory pays by the battle's kind: a mission's gold and xp and the rewards its entry
    /// lists for the level it reaches, raising its level and, the first time, completing it and
    /// unlocking the next mission (or campaign); the others' in their area's file.
    /// </summary>
    public partial class Server
    {
        const int TurnLimit = 50, MissionBattle = 1;
        long lastBattle;

        JsonObject startMission(Call call)
        {
            int id = call.Int("mission_id");
            XElement mission = GameData("missions.xml", "mission", id);
            if (Unlocked(id) == null)
                return Fail("This mission is locked.");
            int cost = (int)mission.Element("energyReq");
            if (Energy() < cost)
                return Fail("Not enough energy.");
            User["energy"] = N(User["energy"]) - cost;
            return NewBattle(new JsonObject { ["extra_battle_id"] = id, ["battle_type"] = MissionBattle }, new JsonObject(), (string)mission.Element("enemyName"),
                ((int)mission.Element("commanderID"), (int)mission.Element("commanderLevel")), mission.Element("deck").Value.Split(',').Select(c => (int.Parse(c), 1)), (int)mission.Element("enemyHealth"));
        }

        /// <summary>
        /// A new battle of the player's active deck against an enemy commander and deck, with the
        /// health given or else the commander's; kv is its kv_store (battle_type and what its end
        /// pays by), fields its kind's own battle fields. Plays on to the player's first choice; the
        /// reply carries the user data.
        /// </summary>
        JsonObject NewBattle(JsonObject kv, JsonObject fields, string name, (int Id, int Level) commander, IEnumerable<(int Id, int Level)> cards, int health = 0)
        {
            JsonObject deck = ActiveDeck;
            JsonNode leader = deck["commander"];
            JsonObject map = new JsonObject();
            JsonObject attacker = Side(map, 1, Lineup(deck["units"]), N(Card(N(leader["hero_id"]), N(leader["level"]))["health"]));
            JsonObject defender = Side(map, 101, cards, health > 0 ? health : N(Card(commander.Id, commander.Level)["health"]));
            JsonObject battle = new JsonObject
            {
                ["battle_id"] = lastBattle = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), lastBattle + 1),
                ["host_id"] = User["user_id"].DeepClone(),
                ["host_is_attacker"] = 1,
                ["attack_commander"] = leader["hero_id"].DeepClone(),
                ["attack_commander_level"] = leader["level"].DeepClone(),
                ["defend_commander"] = commander.Id,
                ["defend_commander_level"] = commander.Level,
                ["enemy_name"] = name,
                ["enemy_size"] = defender["deck"].AsArray().Count,
                ["attacker_deck_count"] = attacker["deck"].AsArray().Count,
                ["defender_deck_count"] = defender["deck"].AsArray().Count,
                ["player_maxhealth"] = attacker["health"].DeepClone(),
                ["enemy_maxhealth"] = defender["health"].DeepClone(),
                ["kv_store"] = kv,
                ["card_map"] = map,
                ["turn"] = new JsonObject(),
                ["state_data"] = new JsonObject { ["attacker_state"] = attacker, ["defender_state"] = defender },
            };
            foreach (var field in fields)
                battle[field.Key] = field.Value?.DeepClone();
            NewTurn(battle, 0);
            NewTurn(battle, 1);
            JsonObject reply = Fight(battle, 0, 0, false, false);
            reply["user_data"] = Copy("user_data");
            return reply;
        }

        /// <summary>A battle against an enemy kept in the state: its name, commander (unit_id, level) and deck.</summary>
        JsonObject NewBattle(JsonObject kv, JsonObject fields, JsonNode enemy)
        {
            return NewBattle(kv, fields, (string)enemy["name"], (N(enemy["commander"]["unit_id"]), N(enemy["commander"]["level"])), Lineup(enemy["deck"]));
        }

        static IEnumerable<(int Id, int Level)> Lineup(JsonNode units)
        {
            return units.AsArray().Select(u => (N(u["unit_id"]), N(u["level"])));
        }

        /// <summary>Plays a card or a combo of two on the player's turn; "skip" plays the rest of the battle on autopilot.</summary>
        JsonObject playCard(Call call)
        {
            JsonObject battle = State["active_battle_data"]?.DeepClone().AsObject();
            if (battle == null || call.Str("battle_id") != battle["battle_id"].ToJsonString())
                return Fail("This battle is over.");
            if (call.Str("skip") == "1")
                return Fight(battle, 0, 0, false, true);
            int uid = call.Int("card_uid"), uid2 = call.Int("card_uid2");
            bool onField = call.Name == "playBattlefieldCard";
            if (!Ints(Side(battle, true)["hand"]).Contains(uid) || uid2 > 0 && !Combos(battle, onField).Any(c => c.Uid == uid && c.Uid2 == uid2 || !onField && c.Uid == uid2 && c.Uid2 == uid))
                return Fail("That card can't be played now.");
            return Fight(battle, uid, uid2, onField, false);
        }

        JsonObject playBattlefieldCard(Call call)
        {
            return playCard(call);
        }

        JsonObject forfeitBattle(Call call)
        {
            JsonObject battle = State["active_battle_data"]?.DeepClone().AsObject();
            return battle == null ? Fail("No battle to forfeit.") : End(battle, false);
        }

        /// <summary>
        /// Plays the battle on from its last turn: the player's turn with the cards given (or the
        /// autopilot's, or none with an empty hand), then the enemy's, until the player has cards
        /// to choose from or the battle ends; returns the reply.
        /// </summary>
        JsonObject Fight(JsonObject battle, int uid, int uid2, bool onField, bool auto)
        {
            while (true)
            {
                var last = battle["turn"].AsObject().Last();
                int number = int.Parse(last.Key);
                JsonObject turn = last.Value.AsObject(), side = Side(battle, number % 2 == 1), foe = Side(battle, number % 2 == 0);
                if (number % 2 == 1)
                {
                    if (auto)
                        (uid, uid2, onField) = AutoPlay(battle);
                    else if (uid == 0 && side["hand"].AsArray().Count > 0)
                        return Save(battle);
                }
                else if (side["deck"].AsArray().Count > 0)
                {
                    uid = Take(side["deck"], N(side["deck"][0]));
                    side["drawn"].AsArray().Add(uid);
                }
                if (uid > 0)
                    Put(battle, turn, side, uid, uid2, onField);
                uid = uid2 = 0;
                Attack(battle, turn, side, foe);
                if (N(foe["health"]) == 0 || number >= TurnLimit)
                    return End(battle, N(foe["health"]) == 0 && number % 2 == 1);
                NewTurn(battle, number + 1);
            }
        }

        /// <summary>Keeps the battle while the player chooses, with the autopilot's choice and the combos in reach.</summary>
        JsonObject Save(JsonObject battle)
        {
            bool onField = N(User["battlefield_combos"]) > 0;
            JsonObject map = battle["card_map"].AsObject();
            battle[onField ? "available_combo_data" : "available_hand_combo_data"] = new JsonArray(Combos(battle, onField).Select(c => (JsonNode)new JsonObject
            {
                ["card_id"] = c.Card,
                ["card_uid1"] = c.Uid,
                ["card_uid2"] = c.Uid2,
                ["cards"] = new JsonObject { ["card1"] = map[c.Uid.ToString()]["unit_id"].DeepClone(), ["card2"] = map[c.Uid2.ToString()]["unit_id"].DeepClone() },
            }).ToArray());
            var auto = AutoPlay(battle);
            battle["auto_play"] = new JsonArray(auto.Uid, auto.Uid2);
            JsonObject data = battle.DeepClone().AsObject();
            data.Remove("state_data");
            // On resume the game deals the whole hand itself, so the turn it waits on keeps no draws.
            battle["turn"].AsObject().Last().Value.AsObject().Remove("draws");
            State["active_battle_data"] = battle;
            return new JsonObject { ["battle_data"] = data };
        }

        /// <summary>Ends the battle; a victory pays what its kind pays.</summary>
        JsonObject End(JsonObject battle, bool won)
        {
            State.Remove("active_battle_data");
            battle.Remove("state_data");
            battle["winner"] = won;
            JsonObject rewards = new JsonObject();
            JsonNode kv = battle["kv_store"];
            string[] keys = !won ? new string[0] : N(kv["battle_type"]) switch
            {
                MissionBattle => MissionWon(N(kv["extra_battle_id"]), rewards),
                HuntingBattle => ArenaWon(N(battle["enemy_id"]), rewards),
                ChallengeBattle => ChallengeWon(N(kv["extra_battle_id"]), rewards),
                GuildWarBattle => GuildWarWon(rewards),
                GuildSiegeBattle => GuildSiegeWon(rewards),
                _ => new string[0],
            };
            if (rewards.Count > 0)
                battle["rewards"] = new JsonArray(rewards);
            JsonObject reply = Reply(keys);
            reply["battle_data"] = battle;
            return reply;
        }

        /// <summary>
        /// Completes the mission and pays its gold and xp, and the cards and gold its entry's
        /// rewards list for the level it reaches.
        /// </summary>
        string[] MissionWon(int id, JsonObject rewards)
        {
            XElement mission = GameData("missions.xml", "mission", id);
            Complete(id);
            JsonNode entry = Unlocked(id);
            JsonNode[] listed = new[] { "card", "gold" }.SelectMany(kind => entry["rewards"]?[kind]?.AsArray() ?? new JsonArray())
                .Where(r => N(r["min_level"]) == N(entry["level"])).ToArray();
            int gold = (int)mission.Element("gold") + listed.Sum(r => N(r["gold"])), xp = (int)mission.Element("xp");
            JsonArray cards = new JsonArray();
            foreach (JsonNode card in listed.Where(r => r["gold"] == null))
                for (int n = N(card["base"] ?? card["number"] ?? 1); n > 0; n--)
                {
                    AddUnit(N(card["id"]));
                    cards.Add(N(card["id"]));
                }
            UnitsChanged();
            if (cards.Count > 0)
                rewards["card"] = cards;
            rewards["gold"] = gold;
            rewards["xp"] = xp;
            Give(0, gold, 0);
            User["xp"] = N(User["xp"]) + xp;
            User["num_missions_won"] = N(User["num_missions_won"]) + 1;
            JsonObject levels = State["player_levels"].AsObject();
            int level = levels.Where(l => N(User["xp"]) >= N(l.Value["xp"])).Max(l => int.Parse(l.Key));
            User["level"] = level;
            User["base_xp"] = N(levels[level.ToString()]["xp"]);
            User["next_xp"] = N((levels[(level + 1).ToString()] ?? levels[level.ToString()])["xp"]);
            return new[] { "user_data", "user_units", "current_missions", "current_campaigns", "mission_completions" };
        }

        /// <summary>Raises the mission's level; the first time, records it and unlocks what follows it.</summary>
        void Complete(int id)
        {
            JsonNode entry = Unlocked(id);
            entry["level"] = N(entry["level"]) + 1;
            JsonArray completions = State["mission_completions"].AsArray();
            if (Find(completions, "mission_id", id) != null)
                return;
            int campaignId = N(entry["campaign_id"]);
            completions.Add(new JsonObject { ["mission_id"] = id, ["campaign_id"] = campaignId, ["complete"] = 1 });
            XElement campaign = GameData("missions.xml", "campaign", campaignId);
            int next = campaign.Elements("mission").Select(m => (int)m).SkipWhile(m => m != id).Skip(1).FirstOrDefault();
            if (next > 0)
            {
                Unlock(next, campaignId);
                return;
            }
            JsonArray campaigns = State["current_campaigns"].AsArray();
            Find(campaigns, "id", campaignId)["completed"] = 1;
            foreach (XElement following in campaign.Parent.Elements("campaign").Where(c => (int)c.Element("campaignReq") == campaignId))
            {
                campaigns.Add(new JsonObject { ["id"] = (int)following.Element("id") });
                Unlock((int)following.Element("mission"), (int)following.Element("id"));
            }
        }

        void Unlock(int id, int campaignId)
        {
            XElement mission = GameData("missions.xml", "mission", id);
            State["current_missions"].AsArray().Add(new JsonObject
            {
                ["id"] = id,
                ["campaign_id"] = campaignId,
                ["level"] = 1,
                ["energy"] = (int)mission.Element("energyReq"),
                ["commander"] = (int)mission.Element("commanderID"),
                ["commander_level"] = (int)mission.Element("commanderLevel"),
            });
        }

        JsonNode Unlocked(int id)
        {
            return Find(State["current_missions"], "id", id);
        }

        /// <summary>
        /// Brings energy (or stamina) up to date as the game counts it: a point per
        /// energy_recharge_time (stamina_recharge_time) seconds since its update time, up to
        /// max_energy (max_stamina); the clock restarts when full.
        /// </summary>
        int Refill(string kind, string timeKey, int recharge)
        {
            int value = N(User[kind]), max = N(User["max_" + kind]);
            recharge = N(User[kind + "_recharge_time"] ?? recharge);
            long last = L(User[timeKey]);
            int gained = (int)Math.Min((Now - last) / recharge, Math.Max(max - value, 0));
            User[kind] = value += gained;
            User[timeKey] = value >= max ? Now : last + gained * recharge;
            return value;
        }

        int Energy()
        {
            return Refill("energy", "last_energy_update_time", 60);
        }

        /// <summary>One side's state as the game resumes it, its cards given uids from the first one on; "deck" holds the cards not drawn.</summary>
        JsonObject Side(JsonObject map, int uid, IEnumerable<(int Id, int Level)> cards, int health)
        {
            JsonArray deck = new JsonArray();
            foreach (var card in cards)
            {
                map[uid.ToString()] = Card(card.Id, card.Level);
                deck.Add(uid++);
            }
            return new JsonObject
            {
                ["health"] = health,
                ["max_health"] = health,
                ["deck"] = deck,
                ["hand"] = new JsonArray(),
                ["drawn"] = new JsonArray(),
                ["field"] = new JsonArray(),
                ["hidden_field_order"] = new JsonObject(),
                ["units"] = new JsonObject(),
            };
        }

        static JsonObject Side(JsonObject battle, bool attacker)
        {
            return battle["state_data"][attacker ? "attacker_state" : "defender_state"].AsObject();
        }

        /// <summary>Opens a turn; on the player's, draws from the deck into the hand.</summary>
        static void NewTurn(JsonObject battle, int number)
        {
            JsonObject turn = new JsonObject();
            foreach (string key in new[] { "draws", "plays", "actions", "attack_kill", "defend_kill" })
                turn[key] = new JsonArray();
            battle["turn"][number.ToString()] = turn;
            JsonObject side = Side(battle, true);
            for (int i = 0; number % 2 == 1 && i < (number == 1 ? 3 : 1) && side["deck"].AsArray().Count > 0; i++)
            {
                int uid = Take(side["deck"], N(side["deck"][0]));
                turn["draws"].AsArray().Add(uid);
                side["hand"].AsArray().Add(uid);
                side["drawn"].AsArray().Add(uid);
            }
        }

        /// <summary>Puts a card, or the combo of two, on the board: a combo with a board card takes its slot.</summary>
        void Put(JsonObject battle, JsonObject turn, JsonObject side, int uid, int uid2, bool onField)
        {
            JsonObject map = battle["card_map"].AsObject(), order = side["hidden_field_order"].AsObject(), units = side["units"].AsObject();
            JsonObject play = new JsonObject();
            int pos = 0;
            while (order.Any(o => N(o.Value) == pos))
                pos++;
            int combo = uid2 > 0 ? Combos(battle, onField, uid, uid2).First().Card : 0;
            int card = Take(side["hand"], uid), damage = 0;
            if (combo > 0)
            {
                foreach (int source in new[] { uid, uid2 })
                    if (units[(source + 1).ToString()] is JsonNode unit)
                        damage += N(map[source.ToString()]["health"]) - N(unit["st"]["health"]);
                if (onField)
                {
                    pos = N(order[uid2.ToString()]);
                    Remove(side, uid2);
                }
                else
                    Take(side["hand"], uid2);
                card = map.Select(c => int.Parse(c.Key)).Where(c => c < 100).Max() + 1;
                map[card.ToString()] = Card(combo, 1);
                play["card1_uid"] = uid;
                play["card2_uid"] = uid2;
            }
            int health = N(map[card.ToString()]["health"]) - damage;
            side["field"].AsArray().Add(card);
            order[card.ToString()] = pos;
            units[(card + 1).ToString()] = new JsonObject { ["a"] = map[card.ToString()]["attack"].DeepClone(), ["m"] = map[card.ToString()]["health"].DeepClone(), ["st"] = new JsonObject { ["health"] = health, ["wait"] = 0 } };
            play["card_uid"] = card;
            play["field_order"] = pos;
            play["status"] = new JsonArray(Status(card, health));
            turn["plays"].AsArray().Add(play);
        }

        /// <summary>Each card that was on the board before this turn hits the living foe card in its slot, else the foe's commander.</summary>
        void Attack(JsonObject battle, JsonObject turn, JsonObject side, JsonObject foe)
        {
            bool attacker = side == Side(battle, true);
            List<int> played = turn["plays"].AsArray().Select(p => N(p["card_uid"])).ToList();
            foreach (int uid in Ints(side["field"]).Except(played))
            {
                if (N(foe["health"]) == 0)
                    break;
                int attack = N(battle["card_map"][uid.ToString()]["attack"]);
                int target = Ints(foe["field"]).FirstOrDefault(f => N(foe["hidden_field_order"][f.ToString()]) == N(side["hidden_field_order"][uid.ToString()]) && Hp(foe, f) > 0);
                JsonNode holder = target > 0 ? foe["units"][(target + 1).ToString()]["st"] : foe;
                int health = Math.Max(0, N(holder["health"]) - attack);
                holder["health"] = health;
                target = target > 0 ? target : attacker ? -2 : -1;
                turn["actions"].AsArray().Add(new JsonObject { ["card_uid"] = uid, ["targets"] = new JsonArray(target), ["value"] = attack, ["status"] = new JsonArray(Status(target, health)) });
            }
            foreach (int dead in Ints(foe["field"]).Where(f => Hp(foe, f) == 0))
            {
                Remove(foe, dead);
                turn[attacker ? "defend_kill" : "attack_kill"].AsArray().Add(dead);
            }
        }

        /// <summary>The autopilot's choice: the first combo in reach, else the strongest card in hand.</summary>
        (int Uid, int Uid2, bool OnField) AutoPlay(JsonObject battle)
        {
            bool onField = N(User["battlefield_combos"]) > 0;
            var combo = Combos(battle, onField).FirstOrDefault();
            JsonNode map = battle["card_map"];
            int best = Ints(Side(battle, true)["hand"]).OrderByDescending(u => N(map[u.ToString()]["attack"]) + N(map[u.ToString()]["health"])).FirstOrDefault();
            return combo.Uid > 0 ? (combo.Uid, combo.Uid2, onField) : (best, 0, onField);
        }

        /// <summary>The researched combos of a hand card with another hand card, or with a board card.</summary>
        IEnumerable<(int Uid, int Uid2, int Card)> Combos(JsonObject battle, bool onField, int uid = 0, int uid2 = 0)
        {
            JsonObject side = Side(battle, true);
            JsonNode map = battle["card_map"];
            List<int> hand = Ints(side["hand"]);
            foreach (int a in hand)
                foreach (int b in onField ? Ints(side["field"]) : hand.Where(h => h > a))
                {
                    int[] ids = { N(map[a.ToString()]["unit_id"]), N(map[b.ToString()]["unit_id"]) };
                    JsonNode combo = State["user_combos"].AsArray().FirstOrDefault(c => new[] { N(c["cards"]["card1"]), N(c["cards"]["card2"]) }.OrderBy(i => i).SequenceEqual(ids.OrderBy(i => i)));
                    if (combo != null && (uid == 0 || a == uid && b == uid2 || a == uid2 && b == uid))
                        yield return (a, b, N(combo["card_id"]));
                }
        }

        static void Remove(JsonObject side, int uid)
        {
            Take(side["field"], uid);
            side["hidden_field_order"].AsObject().Remove(uid.ToString());
            side["units"].AsObject().Remove((uid + 1).ToString());
        }

        static int Hp(JsonObject side, int uid)
        {
            return N(side["units"][(uid + 1).ToString()]["st"]["health"]);
        }

        static JsonObject Status(int uid, int health)
        {
            return new JsonObject { ["card_uid"] = uid, ["status_flag"] = "health", ["value"] = health };
        }

        /// <summary>Removes a value from a list of uids and returns it.</summary>
        static int Take(JsonNode list, int uid)
        {
            JsonNode item = list.AsArray().FirstOrDefault(i => N(i) == uid);
            list.AsArray().Remove(item);
            return uid;
        }

        static List<int> Ints(JsonNode list)
        {
            return list.AsArray().Select(N).ToList();
        }

        /// <summary>A card's entry in the battle's card map: its attack and health at the level, from cards.xml.</summary>
        JsonObject Card(int id, int level)
        {
            XElement stats = Card(id).Elements("stats").First(s => (int)s.Element("level") == level);
            return new JsonObject { ["unit_id"] = id, ["level"] = level, ["attack"] = (int)stats.Element("attack"), ["health"] = (int)stats.Element("health") };
        }
    }
}
