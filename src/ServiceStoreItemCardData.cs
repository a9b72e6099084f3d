/*
 * Holds one card drop of a store item: the card id, a quantity read from "number", a minimum
 * rarity, a level and a type string. ServiceStoreItemData builds its CardDrops list from these.
 */
using System;
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceStoreItemCardData : ServiceData
{
    public int MinRarity;
    public int Quantity;
    public int CardId;
    public int CardLevel;
    public string Type;

    public ServiceStoreItemCardData() {}
    public ServiceStoreItemCardData(JSONObject json)
    {
        Map(json);
    }


    public override void Map(JSONObject json)
    {
        MinRarity = JSONUtils.ToJSONInt(json, "min_rarity", 0);
        Quantity  = JSONUtils.ToJSONInt(json, "number", 0);
        CardId = JSONUtils.ToJSONInt(json, "id", 0);
        // Level defaults to 1, not 0, when "level" is absent. base.Map is not called in this
        // override.
        CardLevel = JSONUtils.ToJSONInt(json, "level", 1);
        Type = JSONUtils.ToJSONString(json, "type", string.Empty);
    }
}
