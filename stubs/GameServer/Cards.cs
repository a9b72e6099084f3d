// Stand-in for the game's server: the deck, card and combo research calls.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServer
{
    public partial class Server
    {
        const int ResearchTask = 1;

        JsonArray Units { get { return State["user_units"].AsArray(); } }
        JsonArray Tasks { get { return State["user_tasks"].AsArray(); } }

        static int[] IntList(string list)
        {
            return JsonNode.Parse(list).AsArray().Select(n => (int)n).ToArray();
        }

        double Config(string key, double fallback)
        {
            return (double?)State["config_data"][key] ?? fallback;
        }

        XElement Card(int id)
        {
            return GameData("cards.xml", "card", id);
        }

        int Rarity(int cardID)
        {
            return (int)Card(cardID).Element("rarity");
        }

        /// <summary>The sum of a per-level cost table (by rarity, then level; level 0 is keyed 999) from one level to another.</summary>
        int Cost(string table, int rarity, int from, int to)
        {
            int cost = 0;
            for (int level = from; level < to; level++)
                cost += (int?)State[table]?[rarity.ToString()]?[level == 0 ? "999" : level.ToString()] ?? 0;
            return cost;
        }

        JsonNode Unit(int index)
        {
            return Find(Units, "unit_index", index);
        }

        /// <summary>After units change: decks hold copies of the units still owned, each unit its salvage value, every card owned stays discovered.</summary>
        void UnitsChanged()
        {
            foreach (JsonNode unit in Units)
                unit["salvage_value"] = Cost("card_recycle_values", Rarity((int)unit["unit_id"]), (int)unit["level"], (int)unit["level"] + 1);
            foreach (JsonNode deck in State["user_decks"].AsArray())
                deck["units"] = new JsonArray(deck["units"].AsArray().Select(u => Unit((int)u["unit_index"])?.DeepClone()).Where(u => u != null).ToArray());
            State["discovered_cards"] = new JsonArray(State["discovered_cards"].AsArray().Select(c => (int)c).Union(Units.Select(u => (int)u["unit_id"])).Select(c => (JsonNode)c).ToArray());
        }

        JsonObject setDeckUnits(Call call)
        {
            JsonNode deck = Find(State["user_decks"], "deck_id", call.Int("deck_id"));
            JsonNode hero = Find(State["user_heroes"], "hero_id", call.Int("commander_index"));
            int[] units = IntList(call.Str("units"));
            if (deck == null || hero == null || (int)hero["unlocked"] != 1 || units.Any(u => Unit(u) == null) || units.Distinct().Count() < units.Length)
                return Fail("Invalid squad.");
            int min = (int)Config("min_deck_size", 25), max = (int)Config("max_deck_size", 999);
            if (units.Length < min || units.Length > max)
                return Fail("A squad holds " + min + " to " + max + " units.");
            deck["units"] = new JsonArray(units.Select(u => Unit(u).DeepClone()).ToArray());
            deck["commander"] = hero.DeepClone();
            return Reply("user_decks");
        }

        JsonObject setDeckCommander(Call call)
        {
            JsonNode deck = Find(State["user_decks"], "deck_id", call.Int("deck_id"));
            JsonNode hero = Find(State["user_heroes"], "hero_id", call.Int("commander_id"));
            if (deck == null || hero == null || (int)hero["unlocked"] != 1) return Fail("Invalid leader.");
            deck["commander"] = hero.DeepClone();
            return Reply("user_decks");
        }

        /// <summary>Takes a squad name of 1 to 20 letters, digits and spaces; a refusal says so in name_message.</summary>
        JsonObject setDeckName(Call call)
        {
            JsonNode deck = Find(State["user_decks"], "deck_id", call.Int("deck_id"));
            if (deck == null) return Fail("Invalid squad.");
            if (!Fits(call.Str("name"), 1))
            {
                JsonObject refused = Fail("That name can't be used.");
                refused["name_message"] = "Use 1 to 20 letters, digits and spaces.";
                return refused;
            }
            deck["name"] = call.Str("name");
            return Reply("user_decks");
        }

        JsonObject setActiveDeck(Call call)
        {
            if (Find(State["user_decks"], "deck_id", call.Int("deck_id")) == null) return Fail("Invalid squad.");
            User["active_deck"] = call.Int("deck_id");
            return Reply("user_data");
        }

        /// <summary>The strongest units owned, as many as a squad holds.</summary>
        JsonNode[] AutoLineup()
        {
            return Units.OrderByDescending(u => Rarity((int)u["unit_id"])).ThenByDescending(u => (int)u["level"])
                .Take((int)Config("max_deck_size", 999)).Select(u => u.DeepClone()).ToArray();
        }

        /// <summary>A squad set to auto is filled with the auto lineup.</summary>
        JsonObject setAutoDeck(Call call)
        {
            JsonNode deck = Find(State["user_decks"], "deck_id", call.Int("deck_id"));
            if (deck == null) return Fail("Invalid squad.");
            deck["autodeck"] = call.Int("value");
            if (call.Int("value") == 1) deck["units"] = new JsonArray(AutoLineup());
            return Reply("user_decks");
        }

        JsonObject getAutoDeck(Call call)
        {
            JsonNode deck = ActiveDeck;
            return new JsonObject { ["auto_deck"] = new JsonObject {
                ["deck_id"] = (int)deck["deck_id"],
                ["commander_index"] = (int)deck["commander"]["hero_id"],
                ["units"] = new JsonArray(AutoLineup().Select(u => (JsonNode)(int)u["unit_index"]).ToArray()) } };
        }

        JsonObject getDiscoveredCards(Call call)
        {
            UnitsChanged();
            return Reply("discovered_cards");
        }

        /// <summary>
        /// Raises a unit to target_level (else one level). Mythics (rarity 5) pay coins and their
        /// fragments (items of the card's id), other cards salvage; instantly, gems for the salvage.
        /// </summary>
        JsonObject Upgrade(Call call, bool instant)
        {
            JsonNode unit = Unit(call.Int("unit_index"));
            if (unit == null) return Fail("Unknown unit.");
            XElement card = Card((int)unit["unit_id"]);
            int rarity = (int)card.Element("rarity"), level = (int)unit["level"];
            int target = call.Int("target_level") > 0 ? call.Int("target_level") : level + 1;
            if (target <= level || target > (int)card.Element("maxLevel")) return Fail("This card is at its highest level.");
            int watts = Cost("card_upgrade_costs", rarity, level, target);
            JsonNode fragments = Find(State["user_items"], "id", (int)unit["unit_id"]);
            if (!instant && rarity == 5 && ((int?)fragments?["number"] ?? 0) < watts) return Fail("Not enough fragments to upgrade this card.");
            bool paid = instant ? Pay("tokens", (int)Math.Ceiling(watts * Config("instant_upgrade_hc_per_watt", 1)))
                : rarity == 5 ? Pay("money", Cost("card_upgrade_sc_costs", rarity, level, target)) : Pay("salvage", watts);
            if (!paid) return Fail("Not enough to upgrade this card.");
            if (!instant && rarity == 5) fragments["number"] = (int)fragments["number"] - watts;
            unit["level"] = target;
            UnitsChanged();
            return Reply("user_units", "user_decks", "user_data", "user_items");
        }

        JsonObject upgradeUnit(Call call)
        {
            return Upgrade(call, false);
        }

        JsonObject buyUpgradeUnit(Call call)
        {
            return Upgrade(call, true);
        }

        /// <summary>Two units of one card at one level make that card one level higher.</summary>
        JsonObject startFusion(Call call)
        {
            int[] parts = IntList(call.Str("components"));
            JsonNode first = Unit(parts[0]), second = Unit(parts[1]);
            if (first == null || second == null || first == second || (int)first["unit_id"] != call.Int("fusion_id") || (int)second["unit_id"] != call.Int("fusion_id")
                || (int)first["level"] != (int)second["level"] || (int)first["level"] >= (int)Card(call.Int("fusion_id")).Element("maxLevel"))
                return Fail("These cards can't be fused.");
            first["level"] = (int)first["level"] + 1;
            Units.Remove(second);
            UnitsChanged();
            JsonObject reply = Reply("user_units", "user_decks");
            reply["upgraded_unit_index"] = parts[0];
            return reply;
        }

        /// <summary>A mythic not owned, for the fragments and coins of its level 0 to 1.</summary>
        JsonObject craftMythicCard(Call call)
        {
            int id = call.Int("card_id");
            if (Card(id) == null || Rarity(id) != 5 || Units.Any(u => (int)u["unit_id"] == id)) return Fail("This card can't be crafted.");
            JsonNode fragments = Find(State["user_items"], "id", id);
            int needed = Cost("card_upgrade_costs", 5, 0, 1);
            if (((int?)fragments?["number"] ?? 0) < needed) return Fail("Not enough fragments to craft this card.");
            if (!Pay("money", Cost("card_upgrade_sc_costs", 5, 0, 1))) return Fail("Not enough coins to craft this card.");
            fragments["number"] = (int)fragments["number"] - needed;
            AddUnit(id);
            UnitsChanged();
            return Reply("user_units", "user_data", "user_items");
        }

        JsonObject Salvage(int[] indices)
        {
            if (indices.Any(i => Unit(i) == null)) return Fail("Unknown unit.");
            int gain = indices.Sum(i => (int)Unit(i)["salvage_value"]);
            foreach (int i in indices) Units.Remove(Unit(i));
            User["salvage"] = Math.Min((int)User["salvage"] + gain, (int)User["caps"]["max_salvage"]);
            UnitsChanged();
            return Reply("user_units", "user_decks", "user_data");
        }

        JsonObject salvageUnit(Call call)
        {
            UnitsChanged();
            return Salvage(new[] { call.Int("unit_index") });
        }

        JsonObject salvageUnitList(Call call)
        {
            UnitsChanged();
            return Salvage(IntList(call.Str("units")));
        }

        XElement Combo(int card1, int card2)
        {
            return GameData("combos.xml", "combo").FirstOrDefault(c => new[] { card1, card2 }.OrderBy(x => x)
                .SequenceEqual(new[] { (int)c.Element("comboCard1ID"), (int)c.Element("comboCard2ID") }.OrderBy(x => x)));
        }

        /// <summary>From research_times by the ingredients' rarity, averaged and rounded up; an hour if none.</summary>
        int ResearchTime(int card1, int card2)
        {
            return (int?)State["research_times"]?[((Rarity(card1) + Rarity(card2) + 1) / 2).ToString()] ?? 3600;
        }

        /// <summary>Gems to finish now: speed_up_base * hours ^ speed_up_coefficient, rounded up.</summary>
        int FinishCost(long seconds)
        {
            return (int)Math.Ceiling(Config("speed_up_base", 0) * Math.Pow(Math.Max(0, seconds) / 3600.0, Config("speed_up_coefficient", 1)));
        }

        /// <summary>Why a research of the call's two cards in its slot can't start, or null.</summary>
        string ResearchRefusal(Call call)
        {
            int card1 = call.Int("card1"), card2 = call.Int("card2"), slot = call.Int("slot_index");
            if (Combo(card1, card2) == null || !Units.Any(u => (int)u["unit_id"] == card1) || !Units.Any(u => (int)u["unit_id"] == card2))
                return "These cards make no combo.";
            if (slot < 1 || slot > (int)User["max_research_slots"]) return "This research slot is locked.";
            return Task(ResearchTask, "slot_index", slot) != null ? "This research slot is busy." : null;
        }

        /// <summary>Puts the combo of two cards in the player's combos.</summary>
        void Learn(int card1, int card2)
        {
            XElement combo = Combo(card1, card2);
            JsonObject learned = new JsonObject { ["card_id"] = (int)combo.Element("resultCardID"), ["level"] = 1,
                ["cards"] = new JsonObject { ["card1"] = (int)combo.Element("comboCard1ID"), ["card2"] = (int)combo.Element("comboCard2ID") } };
            if (!State["user_combos"].AsArray().Any(c => JsonNode.DeepEquals(c, learned))) State["user_combos"].AsArray().Add(learned);
        }

        JsonObject researchCombo(Call call)
        {
            string refusal = ResearchRefusal(call);
            if (refusal != null) return Fail(refusal);
            Tasks.Add(new JsonObject { ["task_type"] = ResearchTask, ["task_index"] = Next(Tasks, "task_index"),
                ["slot_index"] = call.Int("slot_index"), ["task_id_1"] = call.Int("card1"), ["task_id_2"] = call.Int("card2"),
                ["start_time"] = Now, ["end_time"] = Now + ResearchTime(call.Int("card1"), call.Int("card2")) });
            return Reply("user_tasks");
        }

        JsonObject buyResearch(Call call)
        {
            string refusal = ResearchRefusal(call);
            if (refusal != null) return Fail(refusal);
            if (!Pay("tokens", FinishCost(ResearchTime(call.Int("card1"), call.Int("card2"))))) return Fail("Not enough gems.");
            Learn(call.Int("card1"), call.Int("card2"));
            return Reply("user_combos", "user_data");
        }

        JsonObject completeResearch(Call call)
        {
            JsonNode task = Task(ResearchTask, "task_index", call.Int("task_index"));
            if (task == null || (long)task["end_time"] > Now) return Fail("This research is not finished.");
            Tasks.Remove(task);
            Learn((int)task["task_id_1"], (int)task["task_id_2"]);
            return Reply("user_tasks", "user_combos");
        }

        /// <summary>Brings a research's end forward by the seconds given, or to now.</summary>
        JsonObject Hasten(JsonNode task, long seconds = long.MaxValue, params string[] reply)
        {
            if (task == null) return Fail("No research to speed up.");
            task["end_time"] = Math.Max(Now, (long)task["end_time"] - seconds);
            return Reply(new[] { "user_tasks" }.Concat(reply).ToArray());
        }

        JsonObject speedUpResearch(Call call)
        {
            JsonNode task = Task(ResearchTask, "task_index", call.Int("task_index"));
            if (task != null && !Pay("tokens", FinishCost((long)task["end_time"] - Now))) return Fail("Not enough gems.");
            return Hasten(task, long.MaxValue, "user_data");
        }

        JsonObject tutorialRushComboResearch(Call call)
        {
            return Hasten(Task(ResearchTask, "task_index", call.Int("task_index")));
        }

        JsonObject triggerResearchAd(Call call)
        {
            return Hasten(Task(ResearchTask, "task_index", call.Int("task_index")), (long)Config("research_ad_speedup_time", 0));
        }

        /// <summary>Takes one of the player's research boost items off the research in a slot.</summary>
        JsonObject useResearchSpeedUpItem(Call call)
        {
            JsonNode item = Find(State["item_data"], "id", call.Int("item_id")), owned = Find(State["user_items"], "id", call.Int("item_id"));
            if (item?["research_speed_up_time"] == null || ((int?)owned?["number"] ?? 0) < 1) return Fail("You have no such item.");
            JsonNode task = Task(ResearchTask, "slot_index", call.Int("slot_index"));
            if (task != null) owned["number"] = (int)owned["number"] - 1;
            return Hasten(task, (int)item["research_speed_up_time"], "user_items");
        }
    }
}
