/*
 * Purchase requirements of a store item, read from a nested "event" object: the event id, the
 * minimum points and the minimum level.
 */
using UnityEngine;

using DorvaDex.Data;

using LanviMex.Data;
using LanviMex.Utils;


public class ServiceStoreItemReqData : ServiceData
{
    public ServiceStoreItemReqData() {}
    public ServiceStoreItemReqData(JSONObject json)
    {
        Map(json);
    }


    public int EventID { get; set; }
    public int EventMinPoints { get; set; }
    public int EventMinLevel { get; set; }


    public override void Map(JSONObject json)
    {
        base.Map(json);

        // Without "event" none of the three values is assigned, so they keep their current values,
        // which are 0 on a new instance.
        if( json.HasField("event") ) {
            JSONObject eventJSON = json.GetField("event");
            EventID = JSONUtils.ToJSONInt(eventJSON, "event_id", 0);
            EventMinPoints = JSONUtils.ToJSONInt(eventJSON, "min_points", 0);
            EventMinLevel = JSONUtils.ToJSONInt(eventJSON, "min_level", 0);
        }
    }
}
