// Stand-in for the game's server: the store, purchases, ads and boosts, items, mail and the login bonus.
using System;
using System.IO;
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

        static int Int(JsonNode node, string key)
        {
            return (int?)node?[key] ?? 0;
        }

        JsonObject With(JsonObject reply, params string[] keys)
        {
            foreach (string key in keys) reply[key] = Copy(key);
            return reply;
        }

        JsonObject getStoreData(Call call)
        {
            return With(new JsonObject(), "store_items");
        }

        /// <summary>Sells an item for gems (cost_type 1) or gold at the price the player saw.</summary>
        JsonObject buyStoreItem(Call call)
        {
            JsonObject item = State["store_items"].AsArray().FirstOrDefault(i => Int(i, "id") == call.Int("item_id"))?.AsObject();
            bool gems = call.Int("cost_type") == 1;
            if (item == null || item["product_id"] != null || Int(item, gems ? "hc_cost" : "sc_cost") != call.Int("expected_cost"))
                return Fail("That item is not for sale at that price.");
            return Buy(item, item, gems);
        }

        /// <summary>A box at its discount price.</summary>
        JsonObject buyBoxDiscount(Call call)
        {
            JsonObject item = State["store_items"].AsArray().FirstOrDefault(i => Int(i, "id") == call.Int("item_id"))?.AsObject();
            JsonObject discount = item?["box_discount"]?.AsObject();
            if (discount == null || Int(discount, "box_discount_id") != call.Int("discount_id"))
                return Fail("That discount is over.");
            return Buy(item, discount, Int(discount, "hc_cost") > 0);
        }

        JsonObject Buy(JsonObject item, JsonObject price, bool gems)
        {
            string currency = gems ? "tokens" : "money";
            int cost = Int(price, gems ? "hc_cost" : "sc_cost");
            if (Int(User, currency) < cost) return Fail(gems ? "Not enough gems." : "Not enough gold.");
            User[currency] = Int(User, currency) - cost;
            return Open(item);
        }

        JsonObject rechargeEnergy(Call call)
        {
            return Recharge("energy", "last_energy_update_time");
        }

        JsonObject rechargeStamina(Call call)
        {
            return Recharge("stamina", "last_stam_update_time");
        }

        JsonObject Recharge(string kind, string timeKey)
        {
            int cost = Int(State["config_data"], kind + "_recharge_cost");
            if (Int(User, "tokens") < cost) return Fail("Not enough gems.");
            User["tokens"] = Int(User, "tokens") - cost;
            User[kind] = Int(User, "max_" + kind);
            User[timeKey] = (int)Now;
            return With(new JsonObject(), "user_data");
        }

        /// <summary>
        /// Gives what a store item holds: cards drawn from its pack pool (units.unit: rarity range and set,
        /// num_units cards) or one from its box (card: id and count, refilled once every card is drawn),
        /// its listed cards, items, gems, gold and salvage.
        /// </summary>
        JsonObject Open(JsonObject item)
        {
            JsonObject reply = new JsonObject();
            JsonArray units = new JsonArray();
            JsonNode pool = item["units"]?["unit"];
            if (pool != null)
            {
                XElement[] cards = XDocument.Load(Path.Combine(dataFolder, "assets", "cards.xml")).Root.Elements("card")
                    .Where(c => c.Element("isCommander") == null && c.Element("isCombo") == null
                        && (int)c.Element("rarity") >= Int(pool, "min_rarity") && (int)c.Element("rarity") <= Int(pool, "max_rarity")
                        && (Int(pool, "set") == 0 || (int)c.Element("cardSet") == Int(pool, "set"))).ToArray();
                for (int n = Math.Max(Int(item, "num_units"), 1); n > 0; n--)
                    AddUnit(units, (int)cards[Random.Shared.Next(cards.Length)].Element("id"), Int(pool, "min_level"));
            }
            if (item["card"] is JsonArray box)
            {
                JsonObject received = item["cards_received"] as JsonObject;
                if (received == null || box.All(c => Int(received, Int(c, "id").ToString()) >= Int(c, "count")))
                    item["cards_received"] = received = new JsonObject();
                int[] left = box.SelectMany(c => Enumerable.Repeat(Int(c, "id"), Int(c, "count") - Int(received, Int(c, "id").ToString()))).ToArray();
                int drawn = left[Random.Shared.Next(left.Length)];
                received[drawn.ToString()] = Int(received, drawn.ToString()) + 1;
                AddUnit(units, drawn, 1);
                With(reply, "store_items");
            }
            foreach (JsonNode card in item["cards"]?["card"]?.AsArray() ?? new JsonArray())
                for (int n = Math.Max(Int(card, "number"), 1); n > 0; n--) AddUnit(units, Int(card, "id"), Int(card, "level"));
            JsonArray items = new JsonArray();
            foreach (JsonNode gift in item["item"]?.AsArray() ?? new JsonArray())
            {
                AddItem(Int(gift, "id"), Int(gift, "quantity"));
                items.Add(new JsonObject { ["id"] = Int(gift, "id"), ["number"] = Int(gift, "quantity") });
            }
            Give(Int(item, "hc"), Int(item, "gold"), Int(item, "salvage"));
            reply["new_hc"] = Int(item, "hc");
            reply["new_sc"] = Int(item, "gold");
            reply["new_salvage"] = Int(item, "salvage");
            reply["new_units"] = units;
            reply["new_items"] = items;
            return With(reply, "user_data", "user_units", "user_items");
        }

        void AddUnit(JsonArray added, int cardID, int level)
        {
            JsonArray all = State["user_units"].AsArray();
            JsonObject unit = new JsonObject
            {
                ["unit_index"] = all.Select(u => Int(u, "unit_index")).DefaultIfEmpty(0).Max() + 1,
                ["unit_id"] = cardID,
                ["level"] = Math.Max(level, 1)
            };
            all.Add(unit);
            added.Add(unit.DeepClone());
        }

        void AddItem(int itemID, int number)
        {
            JsonArray all = State["user_items"].AsArray();
            JsonNode owned = all.FirstOrDefault(i => Int(i, "id") == itemID);
            if (owned == null) all.Add(owned = new JsonObject { ["id"] = itemID, ["number"] = 0 });
            owned["number"] = Int(owned, "number") + number;
            if (Int(owned, "number") <= 0) all.Remove(owned);
        }

        void Give(int gems, int gold, int salvage)
        {
            User["tokens"] = Int(User, "tokens") + gems;
            User["money"] = Int(User, "money") + gold;
            User["salvage"] = Int(User, "salvage") + salvage;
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
            reply["opened_item"] = Int(item, "id");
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
            int level = Math.Min(Int(User, "boost_level") + 1, table.Count);
            User["boost_level"] = level;
            User["boost_end_time"] = (int)Now + Int(table.FirstOrDefault(b => Int(b, "level") == level), "duration");
            return With(new JsonObject(), "user_data");
        }

        JsonObject getBoostLevel(Call call)
        {
            if (Int(User, "boost_end_time") <= Now) User["boost_level"] = 0;
            return With(new JsonObject(), "user_data");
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
            JsonNode rewards = State["item_data"].AsArray().FirstOrDefault(i => Int(i, "id") == itemID)?["rewards"];
            JsonNode owned = State["user_items"].AsArray().FirstOrDefault(i => Int(i, "id") == itemID);
            if (rewards == null || (itemID > 30000 && itemID < 30200) != adLocked || number < 1 || Int(owned, "number") < number)
                return Fail("You can't use that item.");
            AddItem(itemID, -number);
            Give(Int(rewards, "hc") * number, Int(rewards, "gold") * number, Int(rewards, "sp") * number);
            JsonObject reply = new JsonObject
            {
                ["request"] = new JsonObject { ["item_id"] = itemID },
                ["rewards"] = new JsonObject { ["hc"] = Int(rewards, "hc") * number, ["gold"] = Int(rewards, "gold") * number, ["sp"] = Int(rewards, "sp") * number }
            };
            return With(reply, "user_data", "user_items");
        }

        JsonObject getMailMessages(Call call)
        {
            return With(new JsonObject(), "user_mail");
        }

        JsonObject Mail(Call call)
        {
            return State["user_mail"].AsArray().FirstOrDefault(m => Int(m, "mail_id") == call.Int("mail_id") && Int(m, "type") == call.Int("mail_type"))?.AsObject();
        }

        JsonObject markMessageAsRead(Call call)
        {
            JsonObject mail = Mail(call);
            if (mail == null) return Fail("That message is gone.");
            if (Int(mail, "status") == 0) mail["status"] = 1;
            return With(new JsonObject(), "user_mail");
        }

        /// <summary>Gives a message's reward (gold, hc, sp) once.</summary>
        JsonObject claimMessageRewards(Call call)
        {
            JsonObject mail = Mail(call);
            if (mail?["reward"] == null) return Fail("That message holds no rewards.");
            if (Int(mail, "status") == 2) return Fail("Those rewards have already been claimed.");
            JsonNode reward = mail["reward"];
            Give(Int(reward, "hc"), Int(reward, "gold"), Int(reward, "sp"));
            mail["status"] = 2;
            return With(new JsonObject { ["rewards"] = reward.DeepClone() }, "user_data", "user_mail");
        }

        JsonObject deleteMessage(Call call)
        {
            JsonObject mail = Mail(call);
            if (mail == null) return Fail("That message is gone.");
            State["user_mail"].AsArray().Remove(mail);
            return With(new JsonObject(), "user_mail");
        }

        /// <summary>
        /// At the first init once daily_bonus_reset_time has passed: the next day of the weekly and the
        /// monthly calendars (give_gold, give_hc, give_sp) is given and named in the reply; the next reset
        /// is the coming midnight (UTC).
        /// </summary>
        void ClaimLoginBonus(JsonObject reply)
        {
            if (Now < Int(State, "daily_bonus_reset_time")) return;
            State["daily_bonus_reset_time"] = (int)(Now / 86400 + 1) * 86400;
            foreach (string calendar in new[] { "weekly", "monthly" })
            {
                JsonArray bonuses = State[calendar + "_daily_bonus_data"]?["bonus"]?.AsArray();
                if (bonuses == null || bonuses.Count == 0) continue;
                int day = Int(State[calendar + "_daily_bonus_data"], "num_bonuses_claimed") % bonuses.Count + 1;
                JsonNode bonus = bonuses.First(b => Int(b, "day") == day);
                Give(Int(bonus, "give_hc"), Int(bonus, "give_gold"), Int(bonus, "give_sp"));
                State[calendar + "_daily_bonus_data"]["num_bonuses_claimed"] = day;
                reply["claimed_" + calendar + "_daily_reward"] = day;
            }
        }
    }
}
