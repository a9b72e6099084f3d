// Stand-in for the game's server: the store, purchases, ads and boosts, items, mail and the login bonus.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>The key the store stand-in (stubs/Prime31 GoogleIAB) signs its receipts with.</summary>
        const string StoreSigningKey = "stand-in store";

        JsonObject getStoreData(Call call)
        {
            return Reply("store_items");
        }

        /// <summary>Sells an item for gems (cost_type 1) or gold at the price the player saw.</summary>
        JsonObject buyStoreItem(Call call)
        {
            JsonObject item = Find(State["store_items"], "id", call.Int("item_id"));
            bool gems = call.Int("cost_type") == 1;
            if (item == null || item["product_id"] != null || N(item[gems ? "hc_cost" : "sc_cost"]) != call.Int("expected_cost"))
                return Fail("That item is not for sale at that price.");
            return Buy(item, item, gems);
        }

        /// <summary>A box at its discount price.</summary>
        JsonObject buyBoxDiscount(Call call)
        {
            JsonObject item = Find(State["store_items"], "id", call.Int("item_id"));
            JsonObject discount = item?["box_discount"]?.AsObject();
            if (discount == null || N(discount["box_discount_id"]) != call.Int("discount_id"))
                return Fail("That discount is over.");
            return Buy(item, discount, N(discount["hc_cost"]) > 0);
        }

        JsonObject Buy(JsonObject item, JsonObject price, bool gems)
        {
            string currency = gems ? "tokens" : "money";
            if (!Pay(currency, N(price[gems ? "hc_cost" : "sc_cost"]))) return Fail(gems ? "Not enough gems." : "Not enough gold.");
            return Open(item);
        }

        JsonObject rechargeEnergy(Call call)
        {
            return Recharge("energy", "last_energy_update_time", Energy());
        }

        JsonObject rechargeStamina(Call call)
        {
            return Recharge("stamina", "last_stam_update_time", Stamina());
        }

        /// <summary>Fills energy or stamina for its refill cost per missing point.</summary>
        JsonObject Recharge(string kind, string timeKey, int current)
        {
            int missing = Math.Max(N(User["max_" + kind]) - current, 0);
            if (!Pay("tokens", N(State["config_data"][kind + "_recharge_cost"]) * missing)) return Fail("Not enough gems.");
            User[kind] = N(User["max_" + kind]);
            User[timeKey] = (int)Now;
            return Reply("user_data");
        }

        /// <summary>
        /// Gives what a store item holds: cards drawn from its pack pool (units.unit: rarity range and set,
        /// num_units cards) or one from its box (card: id and count, refilled once every card is drawn),
        /// its listed cards, items, its heroes (hero_xp: a locked one is unlocked, an unlocked one gains
        /// the token's xp), gems, gold and salvage.
        /// </summary>
        JsonObject Open(JsonObject item)
        {
            JsonArray units = new JsonArray();
            JsonNode pool = item["units"]?["unit"];
            if (pool != null)
            {
                XElement[] cards = GameData("cards.xml", "card")
                    .Where(c => c.Element("isCommander") == null && c.Element("isCombo") == null
                        && (int)c.Element("rarity") >= N(pool["min_rarity"]) && (int)c.Element("rarity") <= N(pool["max_rarity"])
                        && (N(pool["set"]) == 0 || (int)c.Element("cardSet") == N(pool["set"]))).ToArray();
                for (int n = Math.Max(N(item["num_units"]), 1); n > 0; n--)
                    units.Add(AddUnit((int)cards[Random.Shared.Next(cards.Length)].Element("id"), N(pool["min_level"])).DeepClone());
            }
            if (item["card"] is JsonArray box)
            {
                JsonObject received = item["cards_received"] as JsonObject;
                if (received == null || box.All(c => N(received[N(c["id"]).ToString()]) >= N(c["count"])))
                    item["cards_received"] = received = new JsonObject();
                int[] left = box.SelectMany(c => Enumerable.Repeat(N(c["id"]), N(c["count"]) - N(received[N(c["id"]).ToString()]))).ToArray();
                int drawn = left[Random.Shared.Next(left.Length)];
                received[drawn.ToString()] = N(received[drawn.ToString()]) + 1;
                units.Add(AddUnit(drawn, 1).DeepClone());
            }
            foreach (JsonNode card in item["cards"]?["card"]?.AsArray() ?? new JsonArray())
                for (int n = Math.Max(N(card["number"]), 1); n > 0; n--) units.Add(AddUnit(N(card["id"]), N(card["level"])).DeepClone());
            JsonArray items = new JsonArray();
            foreach (JsonNode gift in item["item"]?.AsArray() ?? new JsonArray())
            {
                AddItem(N(gift["id"]), N(gift["quantity"]));
                items.Add(new JsonObject { ["id"] = N(gift["id"]), ["number"] = N(gift["quantity"]) });
            }
            JsonArray heroes = new JsonArray();
            foreach (JsonNode token in item["hero_xp"] is JsonArray tokens ? tokens.ToArray() : new[] { item["hero_xp"] }.Where(t => t != null))
            {
                string id = token["id"].ToString();
                JsonArray offers = State["hero_store"].AsArray();
                JsonObject hero = Hero(id == "random" ? N(offers[Random.Shared.Next(offers.Count)]["id"]) : int.Parse(id));
                if (N(hero["unlocked"]) == 1) hero["xp"] = N(hero["xp"]) + N(token["num"]);
                else hero["unlocked"] = 1;
                heroes.Add(new JsonObject { ["hero_id"] = hero["hero_id"].DeepClone(), ["num"] = N(token["num"]) });
            }
            Give(N(item["hc"]), N(item["gold"]), N(item["salvage"]));
            JsonObject reply = item["card"] is JsonArray ? Reply("store_items", "user_data", "user_units", "user_items", "user_heroes") : Reply("user_data", "user_units", "user_items", "user_heroes");
            if (heroes.Count > 0) reply["hero_xp"] = heroes;
            reply["new_hc"] = N(item["hc"]);
            reply["new_sc"] = N(item["gold"]);
            reply["new_salvage"] = N(item["salvage"]);
            reply["new_units"] = units;
            reply["new_items"] = items;
            return reply;
        }

        static string Sign(string receipt)
        {
            return Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(StoreSigningKey), Encoding.UTF8.GetBytes(receipt)));
        }

        /// <summary>
        /// Credits a purchase only from a receipt the store stand-in signed (Google billing); no other
        /// store here takes payment.
        /// </summary>
        JsonObject verifyPurchase(Call call)
        {
            if (call.Str("platform") != "Droid" || call.Str("signature") != Sign(call.Str("receipt_data")))
                return Fail("The purchase could not be verified.");
            string product = (string)JsonNode.Parse(call.Str("receipt_data"))["productId"];
            JsonObject item = State["store_items"].AsArray().FirstOrDefault(i => (string)i["product_id"] == product)?.AsObject();
            if (item == null) return Fail("That product is not sold here.");
            JsonObject reply = Open(item);
            reply["opened_item"] = N(item["id"]);
            reply["product_id"] = product;
            return reply;
        }

        JsonObject initSteamPurchase(Call call)
        {
            return Fail("Steam is not running.");
        }

        /// <summary>A promo pack is sold only through a verified purchase.</summary>
        JsonObject testBuyPromoPack(Call call)
        {
            return Fail("Test purchases are off.");
        }

        /// <summary>One ad watched: a boost level more (up to the config's boost_reward table) for that level's duration.</summary>
        JsonObject recordAdBoost(Call call)
        {
            JsonArray table = State["config_data"]["boost_reward"].AsArray();
            int level = Math.Min(N(User["boost_level"]) + 1, table.Count);
            User["boost_level"] = level;
            User["boost_end_time"] = (int)Now + N(Find(table, "level", level)?["duration"]);
            return Reply("user_data");
        }

        JsonObject getBoostLevel(Call call)
        {
            if (N(User["boost_end_time"]) <= Now) User["boost_level"] = 0;
            return Reply("user_data");
        }

        JsonObject useItem(Call call)
        {
            return UseItem(call.Int("item_id"), call.Int("number"), false);
        }

        JsonObject useAdLockedItem(Call call)
        {
            return UseItem(call.Int("item_id"), 1, true);
        }

        /// <summary>Uses owned items that give rewards; ad crates (ids 30001-30199) only through useAdLockedItem.</summary>
        JsonObject UseItem(int itemID, int number, bool adLocked)
        {
            JsonNode rewards = Find(State["item_data"], "id", itemID)?["rewards"];
            JsonNode owned = Find(State["user_items"], "id", itemID);
            if (rewards == null || (itemID > 30000 && itemID < 30200) != adLocked || number < 1 || N(owned?["number"]) < number)
                return Fail("You can't use that item.");
            AddItem(itemID, -number);
            Give(N(rewards["hc"]) * number, N(rewards["gold"]) * number, N(rewards["sp"]) * number);
            JsonObject reply = Reply("user_data", "user_items");
            reply["request"] = new JsonObject { ["item_id"] = itemID };
            reply["rewards"] = new JsonObject { ["hc"] = N(rewards["hc"]) * number, ["gold"] = N(rewards["gold"]) * number, ["sp"] = N(rewards["sp"]) * number };
            return reply;
        }

        JsonObject getMailMessages(Call call)
        {
            return Reply("user_mail");
        }

        /// <summary>The message with this id and type, or null.</summary>
        JsonObject Mail(int id, int type)
        {
            return State["user_mail"].AsArray().FirstOrDefault(m => N(m["mail_id"]) == id && N(m["type"]) == type)?.AsObject();
        }

        JsonObject markMessageAsRead(Call call)
        {
            JsonObject mail = Mail(call.Int("mail_id"), call.Int("mail_type"));
            if (mail == null) return Fail("That message is gone.");
            if (N(mail["status"]) == 0) mail["status"] = 1;
            return Reply("user_mail");
        }

        /// <summary>Gives a message's reward (gold, hc, sp) once.</summary>
        JsonObject claimMessageRewards(Call call)
        {
            JsonObject mail = Mail(call.Int("mail_id"), call.Int("mail_type"));
            if (mail?["reward"] == null) return Fail("That message holds no rewards.");
            if (N(mail["status"]) == 2) return Fail("Those rewards have already been claimed.");
            JsonNode reward = mail["reward"];
            Give(N(reward["hc"]), N(reward["gold"]), N(reward["sp"]));
            mail["status"] = 2;
            JsonObject reply = Reply("user_data", "user_mail");
            reply["rewards"] = reward.DeepClone();
            return reply;
        }

        JsonObject deleteMessage(Call call)
        {
            JsonObject mail = Mail(call.Int("mail_id"), call.Int("mail_type"));
            if (mail == null) return Fail("That message is gone.");
            State["user_mail"].AsArray().Remove(mail);
            return Reply("user_mail");
        }

        /// <summary>
        /// At the first init once daily_bonus_reset_time has passed: the next day of the weekly and the
        /// monthly calendars (give_gold, give_hc, give_sp) is given and named in the reply; the next reset
        /// is the coming midnight (UTC).
        /// </summary>
        void ClaimLoginBonus(JsonObject reply)
        {
            if (Now < N(State["daily_bonus_reset_time"])) return;
            State["daily_bonus_reset_time"] = (int)(Now / 86400 + 1) * 86400;
            foreach (string calendar in new[] { "weekly", "monthly" })
            {
                JsonArray bonuses = State[calendar + "_daily_bonus_data"]?["bonus"]?.AsArray();
                if (bonuses == null || bonuses.Count == 0) continue;
                int day = N(State[calendar + "_daily_bonus_data"]["num_bonuses_claimed"]) % bonuses.Count + 1;
                JsonNode bonus = Find(bonuses, "day", day);
                Give(N(bonus["give_hc"]), N(bonus["give_gold"]), N(bonus["give_sp"]));
                State[calendar + "_daily_bonus_data"]["num_bonuses_claimed"] = day;
                reply["claimed_" + calendar + "_daily_reward"] = day;
            }
        }
    }
}
