/*
 * One hero XP reward entry: a commander id kept as a string, a name and a reward quantity read
 * from "num". ServiceStoreItemData parses CommanderID as an int unless it is empty or "random".
 */
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceStoreItemHeroXPData : ServiceData
{
    public ServiceStoreItemHeroXPData() {}
    public ServiceStoreItemHeroXPData(JSONObject json)
    {
        Map(json);
    }


    public string CommanderID { get; set; }
    public string Name { get; set; }
    public int RewardQuantity { get; set; }


    public override void Map(JSONObject json)
    {
        base.Map(json);

        CommanderID = JSONUtils.ToJSONString(json, "id", string.Empty);
        Name = JSONUtils.ToJSONString(json, "name", string.Empty);
        RewardQuantity = JSONUtils.ToJSONInt(json, "num", 0);
    }
}
