/*
 * Describes one inventory item as read from JSON: identity, display text, icon, usage effects,
 * what it grants when opened, what it consumes and where to find it. Name, plural name and
 * description are localized on each read from stored raw strings and keys built from ItemID. Map
 * fills every field, while the copy constructor copies only a subset. ConvertFromUserItem uses
 * that copy to clone the user's own record of an item with a different quantity.
 */
using LanviMex;
using LanviMex.Utils;
using DorvaDex.Data;
using System.Collections.Generic;

public class ServiceItemData : ServiceData
{
    public ServiceItemData() { }
    /// <summary>
    /// Copies field by field. Components is assigned by reference, so the copy and the original
    /// share one list. Fields not listed here, such as ActivatedDate, GiveCard, GiveFragment,
    /// IsDeckSlot, the prefab fields and WhereToFind, keep their defaults in the copy.
    /// </summary>
    public ServiceItemData(ServiceItemData original)
    {
        ItemID = original.ItemID;
        LevelReq = original.LevelReq;
        Rarity = original.Rarity;
        _name = original._name;
        _description = original._description;
        Icon = original.Icon;
        IconBundleID = original.IconBundleID;
        Order = original.Order;
        IsUsable = original.IsUsable;
        Quantity = original.Quantity;
        StaminaRefill = original.StaminaRefill;
        RaidRefill = original.RaidRefill;
        DecayTime = original.DecayTime;
        BattlegroundEffect = original.BattlegroundEffect;
        Components = original.Components;
        UseAction = original.UseAction;
        ConsumeQuantity = original.ConsumeQuantity;
        IsMythicFragment = original.IsMythicFragment;
        ResearchSpeedUpTime = original.ResearchSpeedUpTime;
    }
    public ServiceItemData(JSONObject json) 
    { 
        Map (json);
    }

    #region Public Members
    public int ItemID { get; set; }
    public int LevelReq { get; set; }
    public int Rarity { get; set; }
    private string _name;
    /// <summary>
    /// Localized on every read, e.g. ItemID 7 passes the raw name with the key item_7_name.
    /// </summary>
    public string Name { get { return LocalizationUtil.LocalizeString(_name, "item_" + ItemID + "_name"); } }
    /// <summary>
    /// The raw text only has s appended, e.g. a raw name Gem gives Gems, passed with the key
    /// item_7_name_plural for ItemID 7.
    /// </summary>
    public string NamePlural { get { return LocalizationUtil.LocalizeString(_name + "s", "item_" + ItemID + "_name_plural"); } }
    private string _description;
    public string Description { get { return LocalizationUtil.LocalizeString(_description, "item_" + ItemID + "_desc"); } }
    public string Icon { get; set; }
    public int IconBundleID { get; set; }
    public int Order { get; set; }
    public bool IsUsable { get; set; }
    public int StaminaRefill { get; set; }
    public int RaidRefill { get; set; }
    public int Quantity { get; set; }
    public int ConsumeQuantity { get; set; }

    public long DecayTime { get; set; }

    public int BattlegroundEffect { get; set; }

    public int UseAction { get; set; }

    public string ActivatedDate { get; set; }

    public bool GiveCard { get; set; }
    public int GiveCardRarity { get; set; }
    public bool GiveFragment { get; set; }
    public int GiveFragmentID { get; set; }
    public int ResearchSpeedUpTime { get; set; }

    public ServiceAnimatedPrefabData OpenEffect { get; set; }
    public ServiceAssetPrefabData AssetPrefab { get; set; }
    public ServiceAssetPrefabData AssetPrefabSmall { get; set; }
    public ServiceAssetPrefabData AssetPrefabLarge { get; set; }

    /// <summary>
    /// Bounds are exclusive: 2000 and 2200 give false, while 2001 through 2199 give true. The two
    /// range checks below follow the same rule with their own bounds.
    /// </summary>
    public bool IsLeaderComponent { get { return (ItemID > 2000 && ItemID < 2200); } }

    public bool IsAdCrate { get { return (ItemID > 30000 && ItemID < 30200); } }

    public bool IsStone { get { return (ItemID > 200000 && ItemID < 200200); } }

    public bool IsMythicFragment { get; set; }

    public bool IsDeckSlot { get; set; }

    /// <summary>
    /// True for any positive research_speed_up_time; zero or a negative value gives false.
    /// </summary>
    public bool IsResearchBoost { get { return ResearchSpeedUpTime > 0; } }

    public List<ServiceItemData> Components;

    public List<ServiceCallToActionData> WhereToFind { get; set; }



    #endregion Public Members

    

    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        base.Map(json);

        ItemID = json.ToJSONInt("id", 0);
        LevelReq = json.ToJSONInt("level_req", 0);
        Rarity = json.ToJSONInt("rarity", 0);
        _name = json.ToJSONString("name", string.Empty);
        _description = json.ToJSONString("desc", string.Empty);
        ActivatedDate = json.ToJSONString("activated_date", string.Empty);
        Icon = json.ToJSONString("icon", string.Empty);
        IconBundleID = json.ToJSONInt("bundle_id", 0);
        // A missing order sorts as 10000, a missing number counts as 1, and a missing usable field
        // counts as usable because its default of 1 is above 0.
        Order = json.ToJSONInt("order", 10000);
        IsUsable = (json.ToJSONInt("usable", 1) > 0) ? true : false;
        Quantity = json.ToJSONInt("number", 1);
        StaminaRefill = json.ToJSONInt("stamina_refill", 0);
        RaidRefill = json.ToJSONInt("raid_refill", 0);
        DecayTime = json.ToJSONLong("decay_time", 0);
        BattlegroundEffect = json.ToJSONInt("bg_effect", 0);
        UseAction = json.ToJSONInt("use_action", 0);

        if (json.HasField("give_card"))
        {
            GiveCard = true;
            GiveCardRarity = json.GetField("give_card").ToJSONInt("rarity", 0);
        }
        else
        {
            GiveCard = false;
            GiveCardRarity = 0;
        }

        if (json.HasField("give_mythic_fragment"))
        {
            GiveFragment = true;
            string idString = json.GetField("give_mythic_fragment").ToJSONString("fragment_id", "random");
            // A fragment_id other than random must parse as an integer or int.Parse throws a
            // FormatException; random, or a missing fragment_id, maps to 0.
            GiveFragmentID = (idString == "random") ? 0 : int.Parse(idString);
        }
        else
        {
            GiveFragment = false;
            GiveFragmentID = 0;
        }
        
        Components = json.ToJSONList<ServiceItemData>("consume_item");

        // A positive consume count adds a component that is this same item with that quantity,
        // after any consume_item entries; zero or a negative count adds nothing.
        if (json.HasField("consume"))
        {
            ServiceItemData sid = new ServiceItemData();
            sid.ItemID = ItemID;
            sid.Quantity = json.ToJSONInt("consume", 0);
            if (sid.Quantity > 0)
            {
                Components.Add(sid);
            }
        }

        OpenEffect = json.ToJSONValue<ServiceAnimatedPrefabData>("open_effect", null);
        AssetPrefab = json.ToJSONValue<ServiceAssetPrefabData>("prefab", null);
        AssetPrefabSmall = json.ToJSONValue<ServiceAssetPrefabData>("prefab_small", null);
        AssetPrefabLarge = json.ToJSONValue<ServiceAssetPrefabData>("prefab_large", null);

		// The same consume value is kept here as a plain number, and it is 0 when the field is
		// absent.
		ConsumeQuantity = json.ToJSONInt("consume", 0);
        IsMythicFragment = json.ToJSONBool("mythic", false);
        IsDeckSlot = json.ToJSONInt("max_decks", 0) > 0;

        // Without where_to_get, WhereToFind is left unchanged, which is null on a freshly
        // constructed object.
        if (json.HasField("where_to_get"))
        {
            WhereToFind = json.ToJSONList<ServiceCallToActionData>("where_to_get");
        }

        ResearchSpeedUpTime = json.ToJSONInt("research_speed_up_time", 0);
    }

    /// <summary>
    /// Looks the user's item up by ID through Managers.Items, copies it with the copy constructor,
    /// then keeps the quantity of the item passed in.
    /// </summary>
    public static ServiceItemData ConvertFromUserItem(ServiceItemData userItem)
    {
        var serviceItemData = new ServiceItemData(Managers.Items.GetUserItem(userItem.ItemID)) {Quantity = userItem.Quantity};
        return   serviceItemData;
    }
    #endregion
}
