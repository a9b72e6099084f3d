/*
 * A sub-achievement entry mapped from JSON: an id, a name, a description and a numeric status.
 */
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceSubAchievementData : ServiceData
{
    public ServiceSubAchievementData() {}
    public ServiceSubAchievementData(JSONObject json)
    {
        Map(json);
    }


    public int ID { get; set; }
    public int AchievementID { get; set; }
    public string Name { get; set; }
    public string Desc { get; set; }
    public int Status { get; set; }


    public override void Map(JSONObject json)
    {
        base.Map(json);

        // The single "id" field is written to both AchievementID and ID, so the two always match
        // after Map. A missing status gives 0.
        AchievementID = JSONUtils.ToJSONInt(json, "id", 0);
        ID = AchievementID;
        Name = JSONUtils.ToJSONString(json, "name", string.Empty);
        Desc = JSONUtils.ToJSONString(json, "desc", string.Empty);
        Status = JSONUtils.ToJSONInt(json, "status", 0);
    }
}
