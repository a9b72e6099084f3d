/*
 * Maps one day's login reward and converts it to a ServiceRewardData. Map accepts several JSON
 * shapes for packs, cards and items and folds each into a list. It creates the Packs, Cards and
 * Items lists before filling them, so ToRewardData can read them directly.
 */
using LanviMex;
using DorvaDex.Data;
using System.Collections.Generic;

public class ServiceLoginBonusRewardData: ServiceData
{
    public ServiceLoginBonusRewardData() { }
    public ServiceLoginBonusRewardData(JSONObject json) 
    { 
        Map (json);
    }
        
    #region Public Members
    public int Day { get; set; }
    public int SoftCurrency { get; set; }
    public int HardCurrency { get; set; }
    public List<ServiceRewardUnitData> Cards { get; set; }
    public List<ServiceRewardPackData> Packs { get; set; }
    public List<ServiceUserItemData> Items { get; set; }
    public int SalvagePoints { get; set; }
    public int LeaderTokenID { get; set; }
    public int LeaderXP { get; set; }
    public bool IsClaimed { get; set; }
    #endregion Public Members

    #region ServiceData methods
    public override void Map(JSONObject json)
    {
        base.Map(json);

        Day = json.ToJSONInt("day", 0);

        Packs = new List<ServiceRewardPackData>();
        // give_many_packs replaces the empty list, and a give_pack or pack entry is then appended
        // after it. give_pack takes precedence over pack, so the two are never both added.
        if (json.HasField("give_many_packs"))
        {
            Packs = json.ToJSONList<ServiceRewardPackData>("give_many_packs");
        }
        if(json.HasField("give_pack"))
        {
            // A missing quantity defaults to 1 and a missing order to 999; the short pack form
            // below uses the same defaults.
            var pack = new ServiceRewardPackData(
                json["give_pack"].ToJSONInt("id", 0),
                json["give_pack"].ToJSONInt("quantity", 1),
                json["give_pack"].ToJSONInt("order", 999)
                );

            Packs.Add(pack);
        }
        else if (json.HasField("pack"))
        {
            var pack = new ServiceRewardPackData(json.ToJSONInt("pack", 0), 1, 999);
            Packs.Add(pack);
        }

        Cards = new List<ServiceRewardUnitData>();
        if (json.HasField("card"))
        {
            // The field's string form decides the shape: if it starts with [ the field is read as
            // a list, and anything else is read as a single card. The item field below uses the
            // same test.
            if (json.GetField("card").StringValue.StartsWith("["))
            {
                Cards = json.ToJSONList<ServiceRewardUnitData>("card");
            }
            else
            {
				Cards.Add(new ServiceRewardUnitData(json.GetField("card")));
            }
        }

        Items = new List<ServiceUserItemData>();
        if (json.HasField("item"))
        {
            if (json.GetField("item").StringValue.StartsWith("["))
            {
                Items = json.ToJSONList<ServiceUserItemData>("item");
            }
            else
            {
				Items.Add(new ServiceUserItemData(json.GetField("item")));
            }   
        }

        LeaderTokenID = 0;
        LeaderXP = 0;
        if (json.HasField("hero_xp"))
        {
            var heroXP = new ServiceRewardUnitData(json.GetField("hero_xp"));
            // A random hero XP reward is stored as ID -1, which leaves 0 to mean no leader reward;
            // ToRewardData relies on this.
            LeaderTokenID = heroXP.IsRandom ? -1 : heroXP.ID;
            LeaderXP = heroXP.Number;
        }

        HardCurrency = json.ToJSONInt("give_hc", 0);

        SalvagePoints = json.ToJSONInt("give_sp", 0);

        SoftCurrency = json.ToJSONInt("give_gold", 0);
    }

    public ServiceRewardData ToRewardData()
    {
        var serviceRewardData = new ServiceRewardData();

        serviceRewardData.SoftCurrency = SoftCurrency;
        serviceRewardData.HardCurrency = HardCurrency;
        // The Cards and Items lists are handed over by reference, not copied.
        serviceRewardData.Cards = Cards;
        // Only the first pack's ID is carried over, and further packs and pack quantities are not.
        // With no packs the value is 0.
        serviceRewardData.Pack = Packs.Count > 0 ? Packs[0].ID : 0;
        serviceRewardData.Items = Items;
        serviceRewardData.SalvagePoints = SalvagePoints;
        // An ID of 0 means no leader reward and adds nothing, while -1 for a random reward is
        // passed through.
        if (LeaderTokenID != 0)
        {
			var temp = new ServiceRewardUnitData();
			temp.ID = LeaderTokenID;
			temp.Number = LeaderXP;
			serviceRewardData.LeaderTokens.Add(temp);
        }

        return serviceRewardData;
    }
    #endregion
}
