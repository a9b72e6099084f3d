/*
 * Maps one owned item from JSON into its id, a count and a sort order.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceUserItemData : ServiceData
{
	public ServiceUserItemData() {}
	public ServiceUserItemData(JSONObject json) { Map(json); }

    #region Properties
    public int ItemID { get; set; }
    public int Number { get; set; }
    public int Order { get; set; }
    #endregion

    public override void Map(JSONObject json)
    {
        base.Map(json);

        ItemID = json.ToJSONInt("id");
        // The count is read from "quantity" when that key exists, otherwise from "number".
        if (json.HasField("quantity"))
        {
            Number = json.ToJSONInt("quantity");
        }
        else
        {
            Number = json.ToJSONInt("number");
        }
        // A missing order defaults to 999.
        Order = json.ToJSONInt("order", 999);
    }
}
