/*
 * Maps a pending guild invitation from JSON: the guild's id, name, size and total rating, plus the
 * leader and inviter names.
 */
using UnityEngine;

using DorvaDex.Data;

public class ServiceGuildInviteData : ServiceData {

    #region Constructors

    public ServiceGuildInviteData() {}

    #endregion

    #region Properties

    public int GuildID { get; set; }
    public string GuildName { get; set; }
    public int MemberCount { get; set; }
    public int TotalMemberRank { get; set; }
    public string LeaderName { get; set; }
    public string InviterName { get; set; }
    public int MaxMembers { get; set; }

    #endregion

    #region Methods

    public override void Map(JSONObject json) {
        this.GuildID = json.ToJSONInt("faction_id", 0);
        this.GuildName = json.ToJSONString("name");
        this.MemberCount = json.ToJSONInt("num_members", 0);
        this.TotalMemberRank = json.ToJSONInt("total_rating", 0);
        this.LeaderName = json.ToJSONString("leader_name");
        this.InviterName = json.ToJSONString("inviter_name");
        // Uses the same default capacity of 50 as ServiceGuildData.
        this.MaxMembers = json.ToJSONInt("max_members", 50);
    }


    #endregion
}
