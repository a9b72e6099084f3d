/*
 * Maps one guild member row from JSON. Role and Online hold raw codes that are compared with the
 * class constants.
 */
using UnityEngine;

using DorvaDex.Data;

public class ServiceGuildMemberData : ServiceData {

	/// <summary>
	/// Role codes are spaced 0, 5 and 10; values between them match no constant.
	/// </summary>
	public const int ROLE_NONE = 0;
	public const int ROLE_OFFICER = 5;
	public const int ROLE_LEADER = 10;

	/// <summary>
	/// Online states, from offline through recently seen to online now.
	/// </summary>
	public const int ONLINE_NO = 0;
	public const int ONLINE_RECENT = 1;
	public const int ONLINE_NOW = 2;

    #region Constructors

    public ServiceGuildMemberData() {}

    #endregion

    #region Properties

    public int UserID { get; set; }
    /// <summary>
    /// Exact matches, so a leader (10) is not counted as an officer.
    /// </summary>
    public bool IsLeader { get { return this.Role == ROLE_LEADER; } }
	public bool IsOfficer { get { return this.Role == ROLE_OFFICER; } }
    public string Name { get; set; }
    public int Level { get; set; }
    public int PVPRank { get; set; }
    public int CommanderID { get; set; }
    public long LastUpdateTime { get; set; }
    public int Online { get; set; }
    public int Role { get; set; }

    #endregion

    #region Methods

    public override void Map(JSONObject json) {
        this.UserID = json.ToJSONInt("user_id", 0);
        this.Name = json.ToJSONString("name");
        this.Level = json.ToJSONInt("level", 0);
        this.PVPRank = json.ToJSONInt("pvp_rank", 0);
        this.CommanderID = json.ToJSONInt("commander_id", 0);
        this.LastUpdateTime = json.ToJSONLong("last_update_time");
        this.Online = json.ToJSONInt("online", 0);
        this.Role = json.ToJSONInt("member_role", 0);
    }


    #endregion
}
