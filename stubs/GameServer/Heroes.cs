// Stand-in for the game's server: hero training and squad, the tutorial's calls, the player's name, age and profile.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        const int TrainingTask = 2, UpgradeCard = 10201;

        /// <summary>Takes the training level's items and runs a task of its time_required; one hero trains at a time.</summary>
        JsonObject startHeroTraining(Call call)
        {
            JsonObject hero = Find(State["user_heroes"], "hero_id", call.Int("hero_id"));
            if (hero == null || (int)hero["unlocked"] == 0) return Fail("This hero is locked.");
            if (Tasks.Any(t => (int)t["task_type"] == TrainingTask)) return Fail("A hero is already in training.");
            int next = ((int?)hero["training_level"] ?? 0) + 1;
            JsonObject level = Find(State["training_levels"], "id", next);
            if (level == null) return Fail("This hero is fully trained.");
            if ((int)hero["level"] < next) return Fail("Upgrade this hero to level " + next + " to train.");
            JsonObject item = Find(State["user_items"], "id", (int)level["cost"]["item"]);
            int needed = (int)level["cost"]["num"];
            if (item == null || (int)item["number"] < needed) return Fail("Not enough items to train this hero.");
            item["number"] = (int)item["number"] - needed;
            Tasks.Add(new JsonObject
            {
                ["task_type"] = TrainingTask, ["task_index"] = Next(Tasks, "task_index"),
                ["slot_index"] = 0, ["task_id_1"] = (int)hero["hero_id"], ["task_id_2"] = next,
                ["start_time"] = Now, ["end_time"] = Now + (int)level["time_required"]
            });
            return Reply("user_tasks", "user_items");
        }

        /// <summary>Ends a training still running now, for the gems its time left costs to finish.</summary>
        JsonObject rushHeroTraining(Call call)
        {
            JsonObject task = Task(TrainingTask, "task_index", call.Int("task_index"));
            if (task == null) return Fail("No such training.");
            if ((long)task["end_time"] <= Now) return Fail("This training is already done.");
            if (!Pay("tokens", FinishCost((long)task["end_time"] - Now))) return Fail("Not enough gems.");
            task["end_time"] = Now;
            return Reply("user_tasks", "user_data");
        }

        /// <summary>A training that has run its time raises the hero's training level.</summary>
        JsonObject completeHeroTraining(Call call)
        {
            JsonObject task = Task(TrainingTask, "task_index", call.Int("task_index"));
            if (task == null) return Fail("No such training.");
            if ((long)task["end_time"] > Now) return Fail("This training is not done yet.");
            Tasks.Remove(task);
            Find(State["user_heroes"], "hero_id", (int)task["task_id_1"])["training_level"] = (int)task["task_id_2"];
            return Reply("user_tasks", "user_heroes");
        }

        JsonObject updateHeroTraining(Call call)
        {
            return Reply("user_tasks", "user_heroes");
        }

        JsonObject getHeroSquad(Call call)
        {
            return HeroSquad(call.Int("target_user_id") == (int)State["user_data"]["user_id"]);
        }

        /// <summary>
        /// Every hero of the player, marked with its squad_id, and the boosts the squad's heroes
        /// reached in training, summed by kind; another player's squad is empty here.
        /// </summary>
        JsonObject HeroSquad(bool own)
        {
            JsonArray squad = new JsonArray();
            JsonArray bonuses = new JsonArray();
            if (own)
            {
                foreach (JsonNode hero in State["user_heroes"].AsArray())
                {
                    JsonObject member = hero.DeepClone().AsObject();
                    member["user_id"] = State["user_data"]["user_id"].DeepClone();
                    squad.Add(member);
                }
                var kinds = squad.Where(h => (int?)h["squad_id"] == 1)
                    .SelectMany(h => (Find(State["hero_training_upgrades"], "id", (int)h["hero_id"])?["upgrade"].AsArray() ?? new JsonArray())
                        .Where(u => (int)u["level"] <= ((int?)h["training_level"] ?? 0))
                        .GroupBy(Kind).Select(k => k.OrderBy(u => (int)u["level"]).Last()))
                    .GroupBy(Kind);
                foreach (var kind in kinds)
                {
                    JsonObject boost = kind.First()["boost"].DeepClone().AsObject();
                    boost["mult"] = kind.Sum(u => (double)u["boost"]["mult"]);
                    bonuses.Add(new JsonObject { ["level"] = 0, ["boost"] = boost });
                }
            }
            return new JsonObject { ["user_hero_squad"] = squad, ["max_hero_squad_slots"] = own ? Copy("max_hero_squad_slots") : 0, ["user_hero_squad_bonuses"] = bonuses };
        }

        static string Kind(JsonNode upgrade)
        {
            return (string)upgrade["boost"]["type"] + "/" + (string)upgrade["boost"]["id"];
        }

        /// <summary>The squad: up to max_hero_squad_slots unlocked heroes.</summary>
        JsonObject setHeroSquad(Call call)
        {
            int[] ids = JsonNode.Parse(call.Str("heroes")).AsArray().Select(n => (int)n).ToArray();
            if (ids.Length > (int)State["max_hero_squad_slots"]) return Fail("The squad has no room for more heroes.");
            if (ids.Any(id => (int?)Find(State["user_heroes"], "hero_id", id)?["unlocked"] != 1)) return Fail("This hero is locked.");
            foreach (JsonNode hero in State["user_heroes"].AsArray())
                hero["squad_id"] = ids.Contains((int)hero["hero_id"]) ? 1 : 0;
            JsonObject reply = HeroSquad(true);
            reply["user_heroes"] = Copy("user_heroes");
            return reply;
        }

        /// <summary>The player's hero with this id, added locked at level 1 when the player has none.</summary>
        JsonObject Hero(int id)
        {
            JsonObject hero = Find(State["user_heroes"], "hero_id", id);
            if (hero == null) State["user_heroes"].AsArray().Add(hero = new JsonObject { ["hero_id"] = id, ["level"] = 1, ["unlocked"] = 0 });
            return hero;
        }

        /// <summary>Unlocks a hero of the hero store for its sc_cost in money.</summary>
        JsonObject buyHero(Call call)
        {
            JsonObject offer = Find(State["hero_store"], "id", call.Int("hero_id"));
            JsonObject hero = Find(State["user_heroes"], "hero_id", call.Int("hero_id"));
            if (offer == null || (int?)hero?["unlocked"] == 1) return Fail("This hero can't be bought.");
            if (!Pay("money", (int?)offer["sc_cost"] ?? 0)) return Fail("Not enough coins.");
            Hero(call.Int("hero_id"))["unlocked"] = 1;
            return Reply("user_heroes", "user_data");
        }

        /// <summary>Gives the starter pack's hero, as the first deck's commander, and its cards.</summary>
        JsonObject selectStarterPack(Call call)
        {
            JsonObject pack = Find(State["starter_packs"], "id", call.Int("pack_id"));
            if (pack == null) return Fail("No such starter pack.");
            int heroId = int.Parse((string)pack["commander_id"]);
            JsonObject hero = Hero(heroId);
            hero["unlocked"] = 1;
            State["user_decks"][0]["commander"] = hero.DeepClone();
            State["user_data"]["starter_hero_id"] = heroId;
            foreach (JsonNode card in pack["card"].AsArray()) AddUnit(int.Parse((string)card));
            return Reply("user_data", "user_heroes", "user_decks", "user_units");
        }

        JsonObject skipTutorial(Call call)
        {
            State["user_data"]["flags"]["tutorial"] = 1;
            return Reply("user_data");
        }

        /// <summary>Gives the upgrade card the upgrade tutorial uses.</summary>
        JsonObject tutorialGiveUpgradeCard(Call call)
        {
            AddUnit(UpgradeCard);
            JsonObject reply = Reply("user_units");
            reply["new_cards"] = new JsonArray(UpgradeCard);
            return reply;
        }

        /// <summary>Whether a name (the player's, a squad's) of at least this length is up to 20 letters, digits and spaces.</summary>
        static bool Fits(string name, int least)
        {
            return name.Length >= least && name.Length <= 20 && name.All(c => char.IsLetterOrDigit(c) || c == ' ');
        }

        /// <summary>Takes a name of 6 to 20 letters, digits and spaces; a refusal sends the name kept back.</summary>
        JsonObject setUserName(Call call)
        {
            string name = call.Str("name");
            if (!Fits(name, 6))
            {
                JsonObject refused = Fail("That name can't be used.");
                refused["user_data"] = Copy("user_data");
                return refused;
            }
            State["user_data"]["name"] = name;
            return Reply("user_data");
        }

        /// <summary>Keeps the age the player gave in the common fields the analytics read.</summary>
        JsonObject setAge(Call call)
        {
            State["common_fields"]["player_age"] = call.Int("age");
            return Reply("common_fields");
        }

        /// <summary>
        /// A player's profile: the player's own user data, arena standing and the active deck's
        /// commander; or, for another player the server holds (guild members, arena rivals, ranking
        /// rows, war and siege foes), what their entries tell: name, level, rating, commander and
        /// their deck's cards by rarity; with the guild they are a member of.
        /// </summary>
        JsonObject getUserProfile(Call call)
        {
            int id = call.Int("target_user_id");
            JsonObject profile;
            if (id == (int)User["user_id"])
            {
                JsonNode commander = ActiveDeck["commander"];
                profile = User.DeepClone().AsObject();
                profile["pvp_data"] = Copy("pvp_data");
                profile["commander"] = new JsonObject { ["unit_id"] = (int)commander["hero_id"], ["level"] = (int)commander["level"] };
            }
            else
            {
                JsonObject[] entries = State.Where(p => p.Key != "account").SelectMany(p => Players(p.Value)).Where(p => N(p["user_id"]) == id).ToArray();
                if (entries.Length == 0) return Fail("No such player.");
                profile = new JsonObject { ["user_id"] = id };
                foreach (string key in new[] { "name", "level", "commander", "deck" })
                    profile[key] = entries.FirstOrDefault(e => e[key] != null)?[key].DeepClone();
                profile["commander"] ??= new JsonObject { ["unit_id"] = entries.Max(e => N(e["commander_id"])) };
                profile["pvp_data"] = new JsonObject { ["rating"] = entries.Max(e => N(e["pvp_rating"])) };
                JsonNode[] deck = profile["deck"]?.AsArray().ToArray() ?? new JsonNode[0];
                profile["discovered_cards"] = deck.Select(u => N(u["unit_id"])).Distinct().Count();
                profile["cards_by_rarity"] = new JsonObject(deck.GroupBy(u => Rarity(N(u["unit_id"])))
                    .Select(r => new KeyValuePair<string, JsonNode>(r.Key.ToString(), r.Count())));
            }
            JsonObject guild = Guilds.FirstOrDefault(g => Find(g["members"], "user_id", id) != null);
            if (guild != null) profile["guild"] = guild.DeepClone();
            return new JsonObject { ["user_profile_info"] = profile };
        }

        /// <summary>Every entry under a part of the state that names a player (user_id).</summary>
        static IEnumerable<JsonObject> Players(JsonNode node)
        {
            IEnumerable<JsonNode> children = node is JsonObject o ? o.Select(f => f.Value) : node is JsonArray a ? a : Enumerable.Empty<JsonNode>();
            IEnumerable<JsonObject> found = children.SelectMany(Players);
            return node is JsonObject entry && entry["user_id"] != null ? found.Prepend(entry) : found;
        }
    }
}
