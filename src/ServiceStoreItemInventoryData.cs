/*
 * One inventory reward of a store item: the item id from "id" and the amount from "quantity", both
 * 0 when missing.
 */
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceStoreItemInventoryData : ServiceData
{
    public ServiceStoreItemInventoryData() {}
    public ServiceStoreItemInventoryData(JSONObject json)
    {
        Map(json);
    }


    public int InventoryId { get; set; }
    public int RewardQuantity { get; set; }


    public override void Map(JSONObject json)
    {
        base.Map(json);

        InventoryId = JSONUtils.ToJSONInt(json, "id", 0);
        RewardQuantity = JSONUtils.ToJSONInt(json, "quantity", 0);
    }
}
