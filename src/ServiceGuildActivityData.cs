/*
 * Maps one guild activity log entry from JSON: who acted, on whom, when, and a Type meant to match
 * the TYPE_ constants. Missing keys become 0.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceGuildActivityData : ServiceData {

	public const int TYPE_JOIN = 1;
	public const int TYPE_KICK = 2;
	public const int TYPE_LEAVE = 3;
	public const int TYPE_PROMOTE = 4;
	public const int TYPE_DEMOTE = 5;

    #region Constructors

    public ServiceGuildActivityData() {}

    #endregion

    #region Properties

    public int GuildID { get; set; }
    public int ActivityID { get; set; }
    public long Timestamp { get; set; }
    public int Type { get; set; }
    public int UserID { get; set; }
    public string UserName { get; set; }
    public int TargetUserID { get; set; }
    public string TargetUserName { get; set; }
    public int TargetRole { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Unlike the event classes, this does not call base.Map.
    /// </summary>
    public override void Map(JSONObject json) {
        this.GuildID = json.ToJSONInt("faction_id", 0);
        this.ActivityID = json.ToJSONInt("activity_id", 0);
        this.Timestamp = json.ToJSONLong("time", 0);
        this.Type = json.ToJSONInt("type", 0);
		
        this.UserID = json.ToJSONInt("user_id", 0);
        this.UserName = json.ToJSONString("user_name");

        this.TargetUserID = json.ToJSONInt("target_user_id", 0);
        this.TargetUserName = json.ToJSONString("target_user_name");
        // The target's role is read from the member_role key.
        this.TargetRole = json.ToJSONInt("member_role", 0);
    }

    #endregion

}
