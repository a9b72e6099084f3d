/*
 * Maps one timed research or training task from JSON into its type, indices, two task ids and
 * start and end times; a null input leaves the object unchanged.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceUserTaskData : ServiceData
{
	public ServiceUserTaskData() { }
    public ServiceUserTaskData(JSONObject json) { Map(json); }

    #region Properties

    /// <summary>
    /// Codes for the Type property: 1 for research, 2 for training.
    /// </summary>
    public static int TYPE_RESEARCH = 1;
    public static int TYPE_TRAINING = 2;

    public int Type { get; set; }
    public int Index { get; set; }
    public int Slot { get; set; }
    public int TaskID1 { get; set; }
    public int TaskID2 { get; set; }
    public long StartTime { get; set; }
    public long EndTime { get; set; }

    #endregion

    public override void Map(JSONObject json)
    {
        if(json == null) return;

        Type = json.ToJSONInt("task_type");
        Index = json.ToJSONInt("task_index");
        Slot = json.ToJSONInt("slot_index");
        TaskID1 = json.ToJSONInt("task_id_1");
        TaskID2 = json.ToJSONInt("task_id_2");
        // The times are read as int and widened to long, so they stay within int range.
        StartTime = json.ToJSONInt("start_time");
        EndTime = json.ToJSONInt("end_time");
    }
}
