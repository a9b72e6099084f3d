/*
 * Maps a mission completion notice: the mission and campaign IDs and whether the mission is
 * complete. A missing complete field reads as false, and only Map can set the properties.
 */
using DorvaDex.Data;

public class ServiceMissionCompleteData: ServiceData
{
    public ServiceMissionCompleteData() { }
    public ServiceMissionCompleteData(JSONObject json) 
    { 
        Map (json);
    }

    #region Public Members
    public int MissionId { get; private set; }
    public int CampaignId { get; private set; }

    public bool IsComplete { get; private set; }
    #endregion Public Members
    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        base.Map(json);
        MissionId = json.ToJSONInt("mission_id", 0);
        CampaignId = json.ToJSONInt("campaign_id", 0);
        IsComplete = json.ToJSONBool("complete", false);
    }
    #endregion
}
