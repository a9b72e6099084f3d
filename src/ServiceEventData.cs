/*
 * Turns one server JSON event record into a client event object. It resolves localized texts,
 * reads the timing windows and rewards, and picks up the optional challenge, guild war,
 * battleground-effect and previous-cycle data. The JSON constructor hands straight to Map, which
 * fills the properties in one pass. Name and Desc prefer the nested challenge's text over the
 * mapped values. The reward lists are parsed into ServiceEventRewardData objects, which are then
 * stamped with this event's id and given MaxRank values derived from neighbouring tiers.
 */
using LanviMex.Utils;
using System.Collections.Generic;
using System.Linq;

using DorvaDex.Data;

public class ServiceEventData : ServiceData {

    /// <summary>
    /// Action codes kept as raw ints in Action; the EventAction enum below reuses them.
    /// </summary>
    public const int EVENT_ACTION_PVP = 1;
    public const int EVENT_ACTION_PVE = 2;
    public const int EVENT_ACTION_GUILD_WAR = 3;

	public const int EVENT_TYPE_BRAWL = 2;
	public const int EVENT_TYPE_CHALLENGE = 6;
	public const int EVENT_TYPE_GUILD_WAR = 8;
	public const int EVENT_TYPE_GUILD_SIEGE = 9;
    public const int EVENT_TYPE_HERO_SQUAD = 10;

    public static class EventType
    {
        public const int Brawl = EVENT_TYPE_BRAWL;
        public const int Challenge = EVENT_TYPE_CHALLENGE;
        public const int GuildWar = EVENT_TYPE_GUILD_WAR;
        public const int GuildSiege = EVENT_TYPE_GUILD_SIEGE;
        /// <summary>
        /// GuildRaid shares the value 9 with GuildSiege, so a Type of 9 cannot tell the two apart.
        /// </summary>
        public const int GuildRaid = EVENT_TYPE_GUILD_SIEGE;
        public const int HeroSquadChallenge = EVENT_TYPE_HERO_SQUAD;
    }

    public enum EventAction
    {
        Battle_PvP = EVENT_ACTION_PVP,
        Battle_PvE = EVENT_ACTION_PVE,
        GuildWarfare_PvP = EVENT_ACTION_GUILD_WAR,
        /// <summary>
        /// Takes the next implicit value, 4, one past GuildWarfare_PvP.
        /// </summary>
        GuildRaid_PvE,
    }

    private string _name;
    private string _desc;

    #region Constructors

    public ServiceEventData() { }
    public ServiceEventData(JSONObject json) {
        Map(json);
    }

    #endregion

    #region Properties

    public int EventID { get; set; }
    public string Name { 
        get { 
            // A non-empty challenge name wins over _name, so assigning Name has no visible effect
            // while such a challenge is attached.
            if (this.ChallengeData != null && !string.IsNullOrEmpty(this.ChallengeData.Name)) { return this.ChallengeData.Name; }
            return _name; 
        }
        set{ _name = value; }	
    }
    public string Desc { 
        get { 
            if (this.ChallengeData != null && !string.IsNullOrEmpty(this.ChallengeData.Description)) { return this.ChallengeData.Description; }
            return _desc; 
        }
        set{ _desc = value; }	
    }
    public string Desc2 { get; set; }
    public string PointsDesc { get; set; }
    public string Trait { get; set; }
    public string Portrait { get; set; }
    public List<int> Campaigns { get; set; }
    public long StartTime { get; set; }
    public long EndTime { get; set; }
    public long ClaimStartTime { get; set; }
    public long ClaimEndTime { get; set; }
    public int Type { get; set; }
    public List<ServiceEventRewardData> EventRewards { get; set; }
    public List<ServiceEventRewardData> MilestoneRewards { get; set; }
    public int Points { get; set; }
    public ServiceAssetPrefabData PointsAsset { get; set; }
    public ServiceAssetPrefabData PointsRewardAsset { get; set; }
    public int Rank { get; set; }
    public ServiceAssetPrefabData RankAsset { get; set; }
    public bool HasClaimed { get; set; }
    public bool Permanent { get; set; }
    public int Priority { get; set; }
    public string WebPicture { get; set; }
    public string LargeWebPicture { get; set; }
    public int StoreItem { get; set; }
    public int Action { get; set; }
    public bool HasBanner { get; set; }
    public ServiceAssetPrefabData ImagePrefab { get; set; }
    public bool ShowThumbnail { get; set; }
    public ServiceChallengeData ChallengeData { get; set; }
    public ServiceGuildWarData GuildWarData { get; set; }
    public ServiceCombatBattlegroundEffectData BGE { get; set; }

	public long OptInEndTime { get; set; }
	public long MatchmakingEndTime { get; set; }
	public long PrepEndTime { get; set; }
	public long ScoringEndTime { get; set; }
    public int HeroRequirement { get; private set; }
    public int HeroIPRequirement { get; private set; }
    public bool HasRankings { get; private set; }
    public string FullWebPicture { get; private set; }

    public bool IsCycling { get; private set; }
    public int CycleID { get; private set; }
    public ServiceEventData PreviousCycle { get; private set; }

    public int ConfigID { get; private set; }

    public bool DisplayPopup { get; private set; }
    public int DisplayPopupFrequencyHours { get; private set; }

    #endregion

    #region Methods

    public override void Map(JSONObject json) {
        base.Map(json);

        EventID = json.ToJSONInt("id", 0);
        ConfigID = json.ToJSONInt("config_id", 0);

        // A positive config id switches the key family, e.g. config_id 7 gives
        // "event_config_7_name"; otherwise EventID 12 gives "event_12_name".
        if (ConfigID > 0)
        {
            Name = LocalizationUtil.LocalizeString(json.ToJSONString("name"), string.Format("event_config_{0}_name", ConfigID));
            Desc = LocalizationUtil.LocalizeString(json.ToJSONString("desc"), string.Format("event_config_{0}_desc", ConfigID));
        }
        else
        {
            Name = LocalizationUtil.LocalizeString(json.ToJSONString("name"), string.Format("event_{0}_name", EventID));
            Desc = LocalizationUtil.LocalizeString(json.ToJSONString("desc"), string.Format("event_{0}_desc", EventID));
        }
        
        // Desc2 and PointsDesc always key on EventID, even when ConfigID is set.
        Desc2 = LocalizationUtil.LocalizeString(json.ToJSONString("desc2"), string.Format("event_{0}_desc2", EventID));
        PointsDesc = LocalizationUtil.LocalizeString(json.ToJSONString("points_desc"), string.Format("event_{0}_points_desc", EventID));
        
        Trait = json.ToJSONString("trait");
        Portrait = json.ToJSONString("portrait");
        Campaigns = json.ToJSONIntList("campaign");
        StartTime = json.ToJSONLong("start_time");
		// end_time is the claim deadline. Tracking ends at tracking_end_time if present, else at
		// the same moment. Claiming opens claim_delay after tracking ends: end_time 5000 with
		// claim_delay 300 gives EndTime 5000 and ClaimStartTime 5300. The three reads must stay in
		// this order because each uses the one before.
		ClaimEndTime = json.ToJSONLong("end_time");
		EndTime = json.ToJSONLong("tracking_end_time", ClaimEndTime);
		ClaimStartTime = json.ToJSONLong("claim_delay") + EndTime;

		Type = json.ToJSONInt("type", 0);
		EventRewards = json.ToJSONList<ServiceEventRewardData>("event_reward");
		// EventID was set above, so each reward gets this event's id.
		EventRewards.ForEach(x => x.EventID = this.EventID);

		// Builds rank bands by walking tiers in ascending order, each MaxRank being one past the
		// previous tier's MinRank. With MinRanks 1, 5 and 20 for tiers 1 to 3, the MaxRanks become
		// 1, 2 and 6. The list keeps its JSON order; only the objects are changed.
		int nextRank = 1;
		foreach (var reward in EventRewards.OrderBy(x => x.Tier))
		{
			reward.MaxRank = nextRank;
			nextRank = reward.MinRank + 1;
		}

		MilestoneRewards = json.ToJSONList<ServiceEventRewardData>("milestone_reward");
		MilestoneRewards.ForEach(x => x.EventID = this.EventID);

		nextRank = 1;
		// Milestones walk tiers descending, so the highest tier gets MaxRank 1 and each lower tier
		// starts after the one above.
		foreach (var reward in MilestoneRewards.OrderByDescending(x => x.Tier))
		{
			reward.MaxRank = nextRank;
			nextRank = reward.MinRank + 1;
		}

		Points = json.ToJSONInt("points", 0);
		PointsAsset = json.ToJSONValue<ServiceAssetPrefabData>("points_prefab", null);
		PointsRewardAsset = json.ToJSONValue<ServiceAssetPrefabData>("points_reward_prefab", null);
		Rank = json.ToJSONInt("rank", 0);
		RankAsset = json.ToJSONValue<ServiceAssetPrefabData>("rank_prefab", null);
		HasClaimed = json.ToJSONBool("has_claimed", false);
		Permanent = json.ToJSONBool("permanent", false);
		Priority = json.ToJSONInt("priority", 0);
		WebPicture = json.ToJSONString("web_picture");
		LargeWebPicture = json.ToJSONString("web_picture_large");
        FullWebPicture = json.ToJSONString("web_picture_full");

		// Later keys override earlier ones: store_item over bundle_package over event_box, each
		// read falling back to the value so far. With only event_box 12 the result is 12; with
		// store_item 40 as well it is 40.
		StoreItem = json.ToJSONInt("event_box", 0);
		StoreItem = json.ToJSONInt("bundle_package", StoreItem);
		StoreItem = json.ToJSONInt("store_item", StoreItem);

		Action = json.ToJSONInt("view_action", 0);
		// Banner and thumbnail default to shown when their keys are absent; any positive value
		// counts as on.
		HasBanner = json.ToJSONInt("banner", 1) > 0;
		// When these fields are absent the properties keep their earlier values, which are null on
		// a new object.
		if (json.HasField("prefab")) { this.ImagePrefab = new ServiceAssetPrefabData(json.GetField("prefab")); }
		if (json.HasField("challenge_data")) { this.ChallengeData = new ServiceChallengeData(json.GetField("challenge_data")); }
        ShowThumbnail = json.ToJSONInt("thumbnail", 1) > 0;

        HeroRequirement = json.ToJSONInt("hero_requirement", 0);
        HeroIPRequirement = json.ToJSONInt("hero_ip_requirement", 0);

		HasRankings = !json.ToJSONBool("no_ranks", false);

		// When present, this replaces the points_reward_prefab value read earlier with one built
		// by the JSON constructor.
		if (json.HasField("points_reward_prefab")) { this.PointsRewardAsset = new ServiceAssetPrefabData(json.GetField("points_reward_prefab")); }
		if (json.HasField("effect")) { this.BGE = new ServiceCombatBattlegroundEffectData(json.GetField("effect")); }
		// Guild war details are built from the whole event JSON, and only for type 8.
		if (this.Type == EVENT_TYPE_GUILD_WAR) { this.GuildWarData = new ServiceGuildWarData(json); }

        this.IsCycling = json.ToJSONBool("is_cycling", false);
        this.CycleID = json.ToJSONInt("cycle", 0);
        // Cleared first so mapping again without previous_event does not keep a stale cycle.
        this.PreviousCycle = null;
        // Maps recursively, so a nested previous_event inside it is mapped as well.
        if (json.HasField("previous_event")) { this.PreviousCycle = new ServiceEventData(json.GetField("previous_event")); }

		this.OptInEndTime = json.ToJSONLong("opt_in_end_time");
		this.MatchmakingEndTime = json.ToJSONLong("matchmaking_end_time");
		this.PrepEndTime = json.ToJSONLong("prep_end_time");
		this.ScoringEndTime = json.ToJSONLong("scoring_end_time");

        // Only exactly 1 turns the popup on; any other value, including 2, leaves it off.
        this.DisplayPopup = json.ToJSONInt("display_popup", 0) == 1;
        this.DisplayPopupFrequencyHours = json.ToJSONInt("display_popup_delay", 0);
    }

    #endregion
}
