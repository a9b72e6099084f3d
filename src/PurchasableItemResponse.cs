/*
 * Holds the common result of a purchase: new currency totals, an optional banner prefab, new items
 * and hero XP. It serves as the base for purchase verification responses.
 */
using DorvaDex.Data;
using System.Collections.Generic;

public class PurchasableItemResponse : GameServiceResponse
{
    public int hc { get; set; }
    public int sc { get; set; }
    public int sc2 { get; set; }
    public ServiceAssetPrefabData bannerPrefab { get; set; }
    /// <summary>
    /// These two public fields are not set in this constructor; VerifyPurchaseResponse fills
    /// NewCards.
    /// </summary>
    public List<ServiceDeckCardData> NewCards;
    public List<ServiceUserItemData> NewItems;
    public List<ServiceRewardUnitData> HeroXP { get; set; }

    public PurchasableItemResponse(JSONObject json) : base(json)
    {
        //purchase
        if (json.HasField("banner_prefab"))
        {
            // bannerPrefab, NewItems and HeroXP stay null when their fields are absent.
            bannerPrefab = new ServiceAssetPrefabData(json.GetField("banner_prefab"));
        }
        if (json.HasField("new_items"))
        {
            NewItems = json.ToJSONList<ServiceUserItemData>("new_items");
        }
        if (json.HasField("hero_xp"))
        {
            HeroXP = json.ToJSONList<ServiceRewardUnitData>("hero_xp");
        }
        // These currency totals fall back to 0 when missing, so a 0 can mean either no field or a
        // true zero balance.
        hc = json.ToJSONInt("new_hc", 0);
        sc = json.ToJSONInt("new_sc", 0);
        sc2 = json.ToJSONInt("new_salvage", 0);
    }
}
