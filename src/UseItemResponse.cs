/*
 * Reads the item id echoed in the request and any rewards from using that item.
 */
using UnityEngine;
using DorvaDex.Data;

public class UseItemResponse : GameServiceResponse
{
    public UseItemResponse(JSONObject json) : base(json)
    {
        // GetField("request") is dereferenced directly, so the reply must echo a request object.
        itemID = json.GetField("request").ToJSONInt("item_id", 0);
        // rewards is null when no rewards field is returned.
        rewards = json.ToJSONValue<ServiceRewardData>("rewards", null);
    }

    public int itemID { get; set; }
    public ServiceRewardData rewards { get; set; }
}
