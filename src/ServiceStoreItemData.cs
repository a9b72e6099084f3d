/*
 * Maps one store entry from JSON into costs, localized text, art references, reward contents and
 * the shop tabs it appears in. Map also builds nested objects for card pools, box pools, prefabs,
 * requirements, a box discount and a feature filter. Order inside Map matters. Localization keys
 * need ItemID. The box discount copies Picture and AssetPrefab, so those must be read first. The
 * {trait1} and {trait2} substitution runs on Desc and Desc2 after they are localized. ItemType
 * drives the category flags and the default tabs, and ShopTabs exists only after Map has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceStoreItemData : ServiceData
{
    /// <summary>
    /// Stays null unless the JSON has "featuredCards".
    /// </summary>
    public List<int> FeaturedCards;

    public ServiceStoreItemData() {}
    public ServiceStoreItemData(JSONObject json)
    {
        Map(json);
    }


    public int ItemType { get; set; }
    public int ItemID { get; set; }
    public int BoxDiscountID { get; set; }
    public int CardID { get; set; }

    public int RegularCost { get; set; }
    public int PremiumCost { get; set; }
    public int ItemCostID { get; set; }
    public int ItemCostAmount { get; set; }
    public string DisplayPrice { get; set; }
    public int Featured { get; set; }
    public int Priority { get; set; }
    public string PurchasePrice { get; set; }

    public string Name { get; set; }
    public string Desc { get; set; }
    public string Desc2 { get; set; }
    public string Picture { get; set; }
    public string WebPicture { get; set; }
    public string AnimPicture { get; set; }
    public string Icon { get; set; }
    public string Banner { get; set; }
    public string Discount { get; set; }
    public string ProductID { get; set; }
    public long EndTime { get; set; }

    public bool IsPremium { get { return PremiumCost > 0; } }
    /// <summary>
    /// Needs both a positive item id and a positive amount. Both stay 0 when the "cost" object is
    /// absent.
    /// </summary>
    public bool IsItemCost { get { return ItemCostID > 0 && ItemCostAmount > 0; } }
    /// <summary>
    /// ItemType codes used by these flags: 1 is a card pack, 2 a card gacha, 3 currency, and 11 to
    /// 19 challenge items, of which 12 is a challenge gacha.
    /// </summary>
    public bool IsCardGacha { get { return ItemType == 2; } }
    public bool IsDeckSlot { get; set; }
    public List<string> ShopTabs { get; set; }

    public bool IsFeatured { get { return Featured == 1; } }
    public bool IsCardPack { get { return ItemType == 1; } }
    public bool IsCurrency { get { return ItemType == 3; } }
    public bool IsChallengeItem { get { return ItemType >= 11 && ItemType <= 19; } }
    public bool IsChallengeCardGacha { get { return ItemType == 12; } }
    /// <summary>
    /// Any non-empty product_id marks the item as an in-app purchase.
    /// </summary>
    public bool IsIAP { get { return !string.IsNullOrEmpty(ProductID); } }
    public bool IsOfferwall { get; private set; }

    public List<ServiceCardPackPoolData> CardPackPool { get; set; }
    public List<ServiceBoxPoolData> BoxPool { get; set; }
    public Dictionary<int, int> BoxProgress { get; set; }
    public int BoxRewardCardID { get; set; }
    public List<ServiceComboCardData> NewCombos { get; set;}
    public int ChaseCardID { get; set; }
    public string ChaseCardDescription { get; set; }
    public ServiceAssetPrefabData AssetPrefab { get; set; }
    public ServiceAssetPrefabData RewardBanner { get; set; }
    public ServiceAnimatedPrefabData OpenEffect { get; set; }
    public string HelpText { get; set; }
    public ServiceStoreItemReqData Requirements { get; set; }
    public string PopupBannerImage { get; set; }
    public ServiceAssetPrefabData PopupBannerAssetPrefab { get; set; }

    /// <summary>
    /// The premium price wins whenever it is positive. For example, hc_cost 50 with sc_cost 200
    /// gives Cost 50, while hc_cost 0 gives 200.
    /// </summary>
    public int Cost { get { return IsPremium ? PremiumCost : RegularCost; } }
    public ServiceStoreItemData BoxDiscount { get; set; }
    public int HeroXPID { get; set; }
    public bool DisplayRewardList { get; set; }
    public List<ServiceStoreItemHeroXPData> HeroTokens { get; set; }
    public List<ServiceStoreItemInventoryData> InventoryItems { get; set; }
    public List<ServiceStoreItemCardData> CardDrops { get; set; }
    public int HardCurrencyAmount { get; set; }
    public int SoftCurrencyAmount { get; set; }
    public int SalvageAmount { get; set; }
    public int BonusHardCurrencyAmount { get; set; }
    public bool NoDescriptionRewardList { get; set; }
    public bool IsDisplayV2 { get; set; }
    public ServiceStoreFeatureData Feature {get;set;}
    public long RotationTime {get;set;}

    public override void Map(JSONObject json)
    {
        base.Map(json);

        // A missing item_type becomes 5, which none of the type flags match.
        ItemType = JSONUtils.ToJSONInt(json, "item_type", 5);
        ItemID = JSONUtils.ToJSONInt(json, "id", 0);
        BoxDiscountID = JSONUtils.ToJSONInt(json, "box_discount_id", 0);
        RegularCost = JSONUtils.ToJSONInt(json, "sc_cost", 0);
        PremiumCost = JSONUtils.ToJSONInt(json, "hc_cost", 0);
        // The item cost lives in a nested "cost" object with "item" and "num" fields.
        if( json.HasField("cost") ) {
            ItemCostID = JSONUtils.ToJSONInt(json.GetField("cost"), "item", 0);
            ItemCostAmount = JSONUtils.ToJSONInt(json.GetField("cost"), "num", 0);
        }
        CardID = JSONUtils.ToJSONInt(json, "card", -1000); // -1000 represents non-existing card
        DisplayPrice = JSONUtils.ToJSONString(json, "display_price", string.Empty);
        Featured = JSONUtils.ToJSONInt(json, "banner", 0);
        // Items without a priority get 10000.
        Priority = JSONUtils.ToJSONInt(json, "priority", 10000);
        // The key picks a help message by number. The default 2 gives "Messages/Cardpool Help 2",
        // and key 4 gives "Messages/Cardpool Help 4".
        int helpTextKey = JSONUtils.ToJSONInt(json, "help_text_key", 2);
        HelpText = LocalizationUtil.getLocalizedString("Messages/Cardpool Help " + helpTextKey, string.Empty);

        // localized strings
        string localizedKey = "Strings/store_" + ItemID;
        // A localization_key replaces the default prefix "Strings/store_<ItemID>". For example,
        // key "promo" looks up "Strings/promo_name", "Strings/promo_desc" and
        // "Strings/promo_desc2".
        if( json.HasField("localization_key") ) {
            localizedKey = "Strings/" + JSONUtils.ToJSONString(json, "localization_key", string.Empty);
        }
        // The raw "name", "desc" and "desc2" JSON values are passed as the second argument of each
        // lookup.
        Name = LocalizationUtil.getLocalizedString(localizedKey + "_name", JSONUtils.ToJSONString(json, "name", string.Empty));
        Desc = LocalizationUtil.getLocalizedString(localizedKey + "_desc", JSONUtils.ToJSONString(json, "desc", string.Empty));
        Desc2 = LocalizationUtil.getLocalizedString(localizedKey + "_desc2", JSONUtils.ToJSONString(json, "desc2", string.Empty));

        Picture = JSONUtils.ToJSONString(json, "picture", string.Empty);
        WebPicture = JSONUtils.ToJSONString(json, "web_picture", string.Empty);
        AnimPicture = JSONUtils.ToJSONString(json, "anim_picture", string.Empty);
        Icon = JSONUtils.ToJSONString(json, "icon", string.Empty);
        // Banner comes from the "model" field, because the "banner" field is read into Featured
        // instead.
        Banner = JSONUtils.ToJSONString(json, "model", string.Empty);
        Discount = JSONUtils.ToJSONString(json, "discount", string.Empty);
        ProductID = JSONUtils.ToJSONString(json, "product_id", string.Empty);
        EndTime = JSONUtils.ToJSONLong(json, "end_time", 0);

        PopupBannerImage = JSONUtils.ToJSONString(json, "popup_banner", string.Empty);

        // Each prefab object is created only when its field exists; otherwise it stays null.
        if( json.HasField("prefab") ) {
            AssetPrefab = new ServiceAssetPrefabData(json.GetField("prefab"));
        }
        if( json.HasField("banner_prefab") ) {
            RewardBanner = new ServiceAssetPrefabData(json.GetField("banner_prefab"));
        }
        if( json.HasField("popup_banner_prefab") ) {
            PopupBannerAssetPrefab = new ServiceAssetPrefabData(json.GetField("popup_banner_prefab"));
        }

        if( json.HasField("units") ) {
            JSONObject units = json.GetField("units");
            if( units.HasField("unit") ) {
                // A single "unit" object that carries min_rarity is wrapped as a one-entry list.
                // Otherwise "unit" is read as a list. CardPackPool stays null when "units" or
                // "unit" is missing.
                if( units.GetField("unit").HasField("min_rarity") ) {
                    ServiceCardPackPoolData cardpoolData = new ServiceCardPackPoolData();
                    cardpoolData.Map(units.GetField("unit"));
                    CardPackPool = new List<ServiceCardPackPoolData>();
                    CardPackPool.Add(cardpoolData);
                }
                else {
                    CardPackPool = units.ToJSONList<ServiceCardPackPoolData>("unit");
                }
            }
        }

        // The same "card" field also feeds CardID above, read as an int with -1000 as its default.
        if( json.HasField("card") ) {
            BoxPool = json.ToJSONList<ServiceBoxPoolData>("card");
            BoxProgress = new Dictionary<int, int>();
            if( json.HasField("cards_received") ) {
                // Keys of cards_received are parsed as int ids and mapped to their counts.
                // int.Parse throws on a non-numeric key, and Dictionary.Add throws on a repeated
                // one.
                foreach( JSONObject monitorData in json.GetField("cards_received").list ) {
                    BoxProgress.Add(int.Parse(monitorData.Key), monitorData.IntValue);
                }
            }
            else {
                // Without cards_received, every pool ID starts at 0. A repeated ID in BoxPool
                // makes Add throw.
                foreach( ServiceBoxPoolData boxPoolData in BoxPool ) {
                    BoxProgress.Add(boxPoolData.ID, 0);
                }
            }
        }
        else {
            // Without "card", both collections are empty rather than null, so callers can iterate
            // them without a check.
            BoxPool = new List<ServiceBoxPoolData>();
            BoxProgress = new Dictionary<int, int>();
        }

        // BoxRewardCardID stays 0 unless the JSON has reward.card.id.
        if( json.HasField("reward") ) {
            JSONObject rewardJSON = json.GetField("reward");
            if( rewardJSON.HasField("card") ) {
                BoxRewardCardID = JSONUtils.ToJSONInt(rewardJSON.GetField("card"), "id", 0);
            }
        }
        ChaseCardID = JSONUtils.ToJSONInt(json, "chase_card_id", 0);
        // This key always uses ItemID, even when a localization_key was given.
        ChaseCardDescription = LocalizationUtil.getLocalizedString("Strings/store_" + ItemID + "_chase_card_description",
            JSONUtils.ToJSONString(json, "chase_card_description", string.Empty));

        if( json.HasField("featuredCards") ) {
            FeaturedCards = JSONUtils.ToJSONIntList(json, "featuredCards");
        }

        if( json.HasField("new_combos") ) {
            NewCombos = json.ToJSONList<ServiceComboCardData>("new_combos");
        }

        if( json.HasField("open_effect") ) {
            OpenEffect = new ServiceAnimatedPrefabData(json.GetField("open_effect"));
        }

        IsOfferwall = JSONUtils.ToJSONBool(json, "is_offerwall", false);

        // Requirements is null when "req" is absent.
        Requirements = json.ToJSONValue<ServiceStoreItemReqData>("req", null);
        // The discount is mapped as a full store item, then given this item's type, id, picture
        // and prefab so it shows as the same product. This must come after Picture and AssetPrefab
        // are read above.
        if( json.HasField("box_discount") ) {
            BoxDiscount = new ServiceStoreItemData(json.GetField("box_discount"));
            BoxDiscount.ItemType = ItemType;
            BoxDiscount.ItemID = ItemID;
            BoxDiscount.Picture = Picture;
            BoxDiscount.AssetPrefab = AssetPrefab;
        }

        // set the shop tabs this item belongs to
        ShopTabs = new List<string>();
        // The keys of a "tabs" object become the tab names, and its values are not read. Otherwise
        // tabs are derived from the type flags: banner 1 with item_type 1 gives ["featured",
        // "cards"]. "items" is never added this way.
        if( json.HasField("tabs") ) {
            foreach( string key in json.GetField("tabs").keys ) {
                ShopTabs.Add(key);
            }
        }
        else {
            if( IsFeatured ) {
                ShopTabs.Add("featured");
            }
            if( IsCardPack ) {
                ShopTabs.Add("cards");
            }
            if( IsCurrency ) {
                ShopTabs.Add("gems");
            }
        }

        // Cleared first so remapping an instance does not keep hero data from an earlier call.
        HeroXPID = 0;
        HeroTokens = null;
        if( json.HasField("hero_xp") ) {
            // A "hero_xp" with an "id" is a single reward and leaves HeroTokens null. Otherwise it
            // is a list, and the last entry whose CommanderID is neither empty nor "random" sets
            // HeroXPID. int.Parse throws if that id is not numeric.
            if( json.GetField("hero_xp").HasField("id") ) {
                HeroXPID = JSONUtils.ToJSONInt(json.GetField("hero_xp"), "id", 0);
            }
            else {
                HeroTokens = json.ToJSONList<ServiceStoreItemHeroXPData>("hero_xp");
                for( int i = 0; i < HeroTokens.Count; ++i ) {
                    if( HeroTokens[i].CommanderID != string.Empty && HeroTokens[i].CommanderID != "random" ) {
                        HeroXPID = int.Parse(HeroTokens[i].CommanderID);
                    }
                }
            }
        }

        // Reset to null so a remap without "item" drops the old list.
        InventoryItems = null;
        if( json.HasField("item") ) {
            InventoryItems = json.ToJSONList<ServiceStoreItemInventoryData>("item");
        }

        CardDrops = null;
        // Drops need a "cards" object that holds a "card" entry. Otherwise CardDrops is null.
        if( json.HasField("cards") && json.GetField("cards").HasField("card") ) {
            CardDrops = json.GetField("cards").ToJSONList<ServiceStoreItemCardData>("card");
        }

        HardCurrencyAmount = JSONUtils.ToJSONInt(json, "hc", 0);
        SoftCurrencyAmount = JSONUtils.ToJSONInt(json, "gold", 0);
        SalvageAmount = JSONUtils.ToJSONInt(json, "salvage", 0);
        DisplayRewardList = JSONUtils.ToJSONBool(json, "bundle_list", false);
        // Any positive deck_slot number marks the item as a deck slot.
        IsDeckSlot = JSONUtils.ToJSONInt(json, "deck_slot", 0) > 0;
        BonusHardCurrencyAmount = JSONUtils.ToJSONInt(json, "bonus_gems", 0);
        NoDescriptionRewardList = JSONUtils.ToJSONBool(json, "no_desc", false);
        IsDisplayV2 = JSONUtils.ToJSONBool(json, "display_v2", false);
        Feature = json.ToJSONValue<ServiceStoreFeatureData>("feature", null);
        // Fills placeholders from the feature's traits. For example, traits ["fire", "ice"] turn
        // "{trait1} or {trait2}" into "fire or ice". A single trait leaves {trait2} in place.
        if (Feature != null && Feature.Traits != null && Feature.Traits.Count > 0) {
            Desc  = Desc.Replace("{trait1}", Feature.Traits[0]);
            Desc2 = Desc2.Replace("{trait1}", Feature.Traits[0]);
            if (Feature.Traits.Count > 1) {
                Desc  = Desc.Replace("{trait2}", Feature.Traits[1]);
                Desc2 = Desc2.Replace("{trait2}", Feature.Traits[1]);
            }
        }
        RotationTime = JSONUtils.ToJSONLong(json, "rotation_time", 0);
    }
    /// <summary>
    /// Depends on ShopTabs, which only Map creates. For a string list, Find returns null when no
    /// entry equals tabName.
    /// </summary>
    public bool InShopTab(string tabName)
    {
        return ShopTabs.Find((string x) => { return x == tabName; }) != null;
    }
    /// <summary>
    /// Turns a tab name into an order value from 0 to 3. Any other name returns 0, the same as
    /// "featured".
    /// </summary>
    public int shopTabValue(string tabName)
    {
        switch( tabName ) {
            case "featured":
                return 0;
            case "cards":
                return 1;
            case "gems":
                return 2;
            case "items":
                return 3;
        }
        return 0;
    }

    public override string ToString()
    {
        // Summarises only the type, the id and both costs.
        return string.Format("[ServiceStoreItemData: ItemType={0}, ItemID={1}, RegularCost={2}, PremiumCost={3}]", 
            ItemType, ItemID, RegularCost, PremiumCost);
    }
}
