/*
 * Parses one event reward tier into packs, cards, items, hero XP, gems, salvage and coins. It also
 * builds Ordered, the display sequence of RewardOrder entries that point back into those lists.
 * Each kind is appended in a fixed sequence with the order value from its JSON, or 999 when none
 * is given, and the whole list is then sorted by that value. MaxRank is not read from JSON; the
 * owning event assigns it after mapping.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using DorvaDex.Data;

public class ServiceEventRewardData : ServiceData {

    #region Constructors

    public ServiceEventRewardData() { }
    public ServiceEventRewardData(JSONObject json) {
        Map(json);
    }

    #endregion

    #region Properties

    public int EventID { get; set; }
    public int Tier { get; set; }
    public int MinPoints { get; set; }
    public int MinRank { get; set; }
    public int SoftCurrency { get; set; }
    public int HardCurrency { get; set; }
    public List<ServiceRewardUnitData> Cards { get; set; }
    public List<ServiceRewardPackData> Packs { get; set; }
    public List<ServiceUserItemData> Items { get; set; }
    public int SalvagePoints { get; set; }
    public int LeaderTokenID { get; set; }
    public int LeaderXP { get; set; }
    public bool IsClaimed { get; set; }
    public int ItemCount { get; set; }
    public int MaxRank { get; set; }
    public List<RewardOrder> Ordered;

    /// <summary>
    /// Ordered is created in Map, so this and ItemCount are meaningful only after mapping.
    /// </summary>
    public bool IsEmpty { get { return this.Ordered.Count == 0; } }

    #endregion

    #region Methods

    public override void Map(JSONObject json) {
        base.Map(json);

        this.Ordered = new List<RewardOrder>();
        this.ItemCount = 0;

        this.Tier = json.ToJSONInt("tier", 0);

        // Thresholds come from a nested req object; missing keys inside it give 0.
        this.MinPoints = json.GetField("req").ToJSONInt("min_points", 0);
        this.MinRank = json.GetField("req").ToJSONInt("min_rank", 0);
        
        // Holds the display order of whichever currency is being read; 999 puts unspecified
        // rewards last.
        int order = 999;

        this.Packs = new List<ServiceRewardPackData>();
		// give_many_packs replaces the empty list. Then give_pack, or failing that a bare pack id,
		// adds one more pack.
		if (json.HasField("give_many_packs")) { this.Packs = json.ToJSONList<ServiceRewardPackData>("give_many_packs"); }
        if (json.HasField("give_pack")) {
            ServiceRewardPackData pack = new ServiceRewardPackData(json["give_pack"].ToJSONInt("id", 0), json["give_pack"].ToJSONInt("quantity", 1), json["give_pack"].ToJSONInt("order", 999));
            this.Packs.Add(pack);
        } else if (json.HasField("pack")) {
            ServiceRewardPackData pack = new ServiceRewardPackData(json.ToJSONInt("pack", 0), 1, 999);
            this.Packs.Add(pack);
        }

        for (int i = 0; i < this.Packs.Count; i++) {
            // Index is the position in Packs, so a RewardOrder can be resolved back to its pack.
            this.Ordered.Add(new RewardOrder() { Type = EventReward.RewardType.Pack, Order = this.Packs[i].Order, Index = i });
        }

        this.Cards = new List<ServiceRewardUnitData>();
        if (json.HasField("card")) {
            // card may be a JSON array or a single object, told apart by whether its text starts
            // with '['.
            if (json.GetField("card").StringValue.StartsWith("[")) {
                Cards = json.ToJSONList<ServiceRewardUnitData>("card");
            }
            else {
                Cards.Add(new ServiceRewardUnitData(json.GetField("card")));
            }

            for (int i = 0; i < this.Cards.Count; i++) {
                this.Ordered.Add(new RewardOrder() { Type = EventReward.RewardType.Card, Order = this.Cards[i].Order, Index = i });
            }
        }

        this.Items = json.ToJSONList<ServiceUserItemData>("item");
        for (int i = 0; i < this.Items.Count; i++) {
            this.Ordered.Add(new RewardOrder() { Type = EventReward.RewardType.Item, Order = this.Items[i].Order, Index = i });
        }

        this.LeaderTokenID = 0;
        this.LeaderXP = 0;
        if (json.HasField("hero_xp")) {
            var heroXP = new ServiceRewardUnitData(json.GetField("hero_xp"));

            // A random hero XP reward is marked with LeaderTokenID -1. Its RewardOrder carries no
            // Index, which stays 0.
            this.LeaderTokenID = heroXP.IsRandom ? -1 : heroXP.ID;
            this.LeaderXP = heroXP.Number;

            this.Ordered.Add(new RewardOrder() { Type = EventReward.RewardType.LeaderToken, Order = heroXP.Order });
        }

        // The give_hc object supplies both quantity and order; the flat hc key gives only a
        // quantity, with order 999. Gems enter Ordered only when the quantity is positive.
        if(json.HasField("give_hc")) {
            HardCurrency = json.GetField("give_hc").ToJSONInt("quantity", 0);
            order = json.GetField("give_hc").ToJSONInt("order", 999);
        } else {
            HardCurrency = json.ToJSONInt("hc", 0);
            order = 999;
        }
        if (this.HardCurrency > 0) { this.Ordered.Add(new RewardOrder() { Type = EventReward.RewardType.Gems, Order = order }); }
        
        if (json.HasField("give_sp")) {
            SalvagePoints = json["give_sp"].ToJSONInt("quantity", 0);
            order = json["give_sp"].ToJSONInt("order", 999);
        } else {
            SalvagePoints = json.ToJSONInt("sp", 0);
            order = 999;
        }
        if (this.SalvagePoints > 0) { this.Ordered.Add(new RewardOrder() { Type = EventReward.RewardType.Salvage, Order = order }); }

        // Coins take give_gold first, then gold, then sc.
        if (json.HasField("give_gold")) {
            SoftCurrency = json.GetField("give_gold").ToJSONInt("quantity", 0);
            order = json.GetField("give_gold").ToJSONInt("order", 999);
        } else if (json.HasField("gold")) {
            SoftCurrency = json.ToJSONInt("gold", 0);
            order = 999;
        } else {
            SoftCurrency = json.ToJSONInt("sc", 0);
            order = 999;
        }
        if (this.SoftCurrency > 0) { this.Ordered.Add(new RewardOrder() { Type = EventReward.RewardType.Coins, Order = order }); }

        // OrderBy is stable, so ties keep the append sequence: packs, cards, items, hero XP, gems,
        // salvage, coins. Gems with order 1 and a pack with 999 list gems first.
        this.Ordered = this.Ordered.OrderBy(x => x.Order).ToList();
        // Counts reward entries, not quantities; 500 coins count as one.
        this.ItemCount = this.Ordered.Count;

        this.IsClaimed = json.ToJSONBool("is_claimed", false);
    }

    #region Data Structures

    /// <summary>
    /// Type selects which list to look in and Index is the position in it. Index is meaningful only
    /// for packs, cards and items.
    /// </summary>
    public class RewardOrder {
        public EventReward.RewardType Type;
        public int Index;
        public int Order;
    }

    #endregion

    #endregion
}
