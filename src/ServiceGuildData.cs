/*
 * Maps a guild's summary and, when present, its member, invite and bonus lists from JSON. The
 * guild id accepts any of three key names. The icon id is checked against the guild manager's icon
 * list and replaced by the first entry when unknown, so that list must be loaded and non-empty
 * before mapping. Lists whose keys are absent keep their earlier values, which are null on a new
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

using DorvaDex.Data;

public class ServiceGuildData : ServiceData {

	public const int RECRUITMENT_OPEN = 0;
	public const int RECRUITMENT_INVITE = 1;
	public const int RECRUITMENT_CLOSED = 2;

    #region Constructors

    public ServiceGuildData() {}
    public ServiceGuildData(JSONObject json) {
        Map(json);
    }

    #endregion

    #region Properties

    public int GuildID { get; set; }
    public int LeaderID { get; set; }
    public string Name { get; set; }
    public bool Inactive { get; set; }
    public string Message { get; set; }
    public int RecruitmentStatus { get; set; }
    public int TotalMemberRank { get; set; }
    public int MinMemberRank { get; set; }
    public int MaxMembers{ get; set; }
    public int MemberCount { get; set; }
    public int ActiveMemberCount { get; set; }
    public int OnlineMemberCount { get; set; }
    public int Rank { get; set; }
    public int Icon { get; set; }
    public List<ServiceGuildMemberData> Members { get; set; }
    public List<ServiceGuildMemberData> Invites { get; set; }

    public List<ServiceGuildBonusData> Bonuses { get; set; }

    #endregion

    #region Methods

    public override void Map(JSONObject json) {
        // Precedence is faction_id, then guild_id, then id, then 0.
        this.GuildID = json.ToJSONInt("faction_id", json.ToJSONInt("guild_id", json.ToJSONInt("id", 0)));
        this.LeaderID = json.ToJSONInt("leader_id", 0);
        this.Name = json.ToJSONString("name");
        this.Inactive = json.ToJSONBool("inactive", false);
        if (json.HasField("message")) {
            // An absent message becomes an empty string rather than null.
            this.Message = json.GetField("message").OwnToJSONString();
        }
        else {
            this.Message = string.Empty;
        }
        this.RecruitmentStatus = json.ToJSONInt("recruitment_status", ServiceGuildData.RECRUITMENT_OPEN);
        this.TotalMemberRank = json.ToJSONInt("total_rating", 0);
        this.MinMemberRank = json.ToJSONInt("min_rating", 0);
        // Capacity defaults to 50 members when the key is absent.
        this.MaxMembers = json.ToJSONInt("max_members", 50);
        this.MemberCount = json.ToJSONInt("num_members", 0);
        this.ActiveMemberCount = json.ToJSONInt("active_members", 0);
        this.OnlineMemberCount = json.ToJSONInt("online_members", 0);
        this.Rank = json.ToJSONInt("rank", 0);
        // guild_icon takes precedence over icon_id.
        this.Icon = json.ToJSONInt("guild_icon", json.ToJSONInt("icon_id", 0));
        // An unknown icon, say 99 when the list has no id 99, falls back to the first listed icon.
        if (!Managers.Guild.GuildIcons.Exists(x => x.IconId == this.Icon)) { this.Icon = Managers.Guild.GuildIcons[0].IconId; }
        if (json.HasField("members")) { this.Members = json.ToJSONList<ServiceGuildMemberData>("members"); }
        if (json.HasField("invites")) { this.Invites = json.ToJSONList<ServiceGuildMemberData>("invites"); }

        if(json.HasField("guild_bonuses")) { Bonuses = json.ToJSONList<ServiceGuildBonusData>("guild_bonuses"); }
    }

    #endregion
}
