/*
 * Holds client-wide settings read from one JSON object: combat switches, costs, deck size bounds,
 * review prompt rules, feature flags, unlock levels and home-screen asset references. Data enters
 * through Map, called by the JSON constructor or later. Each call overwrites every property with
 * the JSON value or with the fallback given as the second argument. Most setters are private, so
 * after mapping only the asset references, GuildUpdateMinutes and WinStreaksEnabled can be changed
 * from outside.
 */
using System;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceConfigData : ServiceData
{
	public ServiceConfigData() {}
	/// <summary>
	/// Fills every property straight away through Map; the parameterless constructor leaves them
	/// all at their type defaults, including null lists.
	/// </summary>
	public ServiceConfigData(JSONObject json)
	{
			Map(json);
	}
	public bool CombatAutoShift {get;private set;}
	public bool CombatTrample {get;private set;}
	public float CombatHealthMod {get;private set;}
	public int GuildLevelReq {get;private set;}
	public int GuildCost {get;private set;}
	public int EnergyRechargeCost {get;private set;}
	public int StaminaRechargeCost {get;private set;}
	public int StartingCardSalvageLevel {get;private set;}
	public int MinimumDeckSizeRequirement {get;private set;}
	public int MaximumDeckSizeRequirement {get;private set;}
	public List<ServiceMenuCharacterData> MenuCharacters {get;private set;}
	public int SpeedUpCostBase {get;private set;}
	public float SpeedUpCostExponent {get;private set;}
	public bool DisplayEventPopup {get;private set;}
	public bool ShowIntro {get;private set;}
	public bool PracticeModeEnabled {get;private set;}
	public bool InventoryEnabled {get;private set;}
	public bool GuildChatRequiresCoppa {get;private set;}
	public int ReviewMaxCount {get;private set;}
	public int ReviewTriggerThreshold {get;private set;}
	public int ReviewMinLevel {get;private set;}
	public bool ReviewResearchRequired {get;private set;}
	public bool ReviewEnabled {get;private set;}
	public string ReviewFeedbackLink {get;private set;}
	public bool ReviewFeedbackToForum {get;private set;}
	public List<ServiceBoostRewardData> BoostRewards {get;private set;}
	public string COPPAMessage {get;private set;}
	public float SlowNetworkTime {get;private set;}
	public int TimeHackThreshold {get;private set;}
	public bool LeaderboardEnabled {get;private set;}
	public bool GoogleLeaderboardEnabled {get;private set;}
	public bool MythicRarityTutorialEnabled {get;private set;}
	public int ResearchAdSpeedUpTime {get;private set;}
	public int LocalizationVersion {get;private set;}
	public int LocalizationBundleID {get;private set;}
	public ServiceAssetPrefabData HomeChallengesAsset {get;set;}
	public ServiceAssetPrefabData HomeResearchsAsset {get;set;}
	public ServiceAssetPrefabData HomeEditDeckAsset {get;set;}
	public ServiceAssetPrefabData HomeAdventureAsset {get;set;}
	public ServiceAssetPrefabData HomeShopAsset {get;set;}
	public ServiceAssetPrefabData HomeArenaAsset {get;set;}
	public ServiceAssetPrefabData HomeGuildWarAsset {get;set;}
	public ServiceAssetPrefabData InlineTextIconsAsset {get;set;}
	public int SpecialEventsPopupThreshold {get;private set;}
	public bool AllowGuildLeaveDuringRumble {get;private set;}
	public int GuildUpdateMinutes {get;set;}
	public bool WinStreaksEnabled {get;set;}
	public float InstantUpgradeHCPerWatt {get;private set;}
	public float InstantUpgradeHCPerHeroToken {get;private set;}
	public int ChallengeUnlockLevel {get;private set;}
	public bool MailboxDisabled {get;private set;}
	public bool MailClaimEnabled {get;private set;}
	public bool MasteryRewardsEnabled {get;private set;}
	public List<ServiceMissionRewardData> MasteryRewards {get;private set;}
	public bool OnyxMasteryEnabled {get;private set;}
	public int MetaCurrencyID {get;private set;}
	public bool SiegeEnabled {get;private set;}
	public int MailboxRewardDelay {get;private set;}
	public int BattleSpeedUnlockLevel {get; private set;}
	public int GuildUnlockLevel { get; private set; }
	public bool AllSkillsAreInstant { get; private set; }

	public int SquadUnlockRank { get; private set; }

	public override void Map(JSONObject json)
	{
		CombatAutoShift = json.ToJSONBool("combat_autoshift", false);
		CombatTrample = json.ToJSONBool("combat_trample", false);
		CombatHealthMod = json.ToJSONFloat("combat_health_mod", 1f);
		GuildLevelReq = json.ToJSONInt("guild_level_req", 0);
		GuildCost = json.ToJSONInt("guild_cost", 0);
		// Recharge costs and the maximum deck size fall back to 999 when absent, while the minimum
		// deck size falls back to 25.
		EnergyRechargeCost = json.ToJSONInt("energy_recharge_cost", 999);
		StaminaRechargeCost = json.ToJSONInt("stamina_recharge_cost", 999);
		StartingCardSalvageLevel = json.ToJSONInt("restrict_salvaging_starting_cards_level", 10);
		MinimumDeckSizeRequirement = json.ToJSONInt("min_deck_size", 25);
		MaximumDeckSizeRequirement = json.ToJSONInt("max_deck_size", 999);
		// The base and exponent come from speed_up_base and speed_up_coefficient; with both keys
		// absent they are 0 and 1.
		SpeedUpCostBase = json.ToJSONInt("speed_up_base", 0);
		SpeedUpCostExponent = json.ToJSONFloat("speed_up_coefficient", 1f);
		// These three flags arrive as integers and are true only for values above zero: 1 or 2
		// give true, 0 or -1 give false. DisplayEventPopup defaults to on, the other two to off.
		DisplayEventPopup = json.ToJSONInt("display_event_popup", 1) > 0;
		PracticeModeEnabled = json.ToJSONInt("pvp_practice_enabled", 0) > 0;
		InventoryEnabled = json.ToJSONInt("inventory_enabled", 0) > 0;
		// Defaults to true, so without the key guild chat is treated as requiring COPPA.
		GuildChatRequiresCoppa = json.ToJSONBool("guild_chat_coppa_required", true);
		ShowIntro = json.ToJSONBool("show_intro", false);
		// Reassigned on every call from the intro_characters list, so the previously held list is
		// replaced.
		MenuCharacters = json.ToJSONList<ServiceMenuCharacterData>("intro_characters");
		ReviewMaxCount = json.ToJSONInt("review_max_count", 0);
		ReviewTriggerThreshold = json.ToJSONInt("review_trigger_threshold", 0);
		ReviewMinLevel = json.ToJSONInt("review_min_level", 4);
		ReviewResearchRequired = json.ToJSONBool("review_research_req", false);
		// ReviewEnabled is read from the review_popup key and is off by default.
		ReviewEnabled = json.ToJSONBool("review_popup", false);
		ReviewFeedbackLink = json.ToJSONString("review_feedback_link", string.Empty);
		ReviewFeedbackToForum = json.ToJSONBool("review_feedback_forum", false);
		BoostRewards = json.ToJSONList<ServiceBoostRewardData>("boost_reward");
		COPPAMessage = json.ToJSONString("coppa_message", string.Empty);
		SlowNetworkTime = json.ToJSONFloat("slow_network_time", 0f);
		TimeHackThreshold = json.ToJSONInt("time_hack_threshold", 60);
		// LeaderboardEnabled defaults to true, unlike GoogleLeaderboardEnabled further down, which
		// defaults to false.
		LeaderboardEnabled = json.ToJSONBool("leaderboard_enabled", true);
		LocalizationVersion = json.ToJSONInt("localization_version", 1);
		LocalizationBundleID = json.ToJSONInt("localization_bundle_id", 0);
		ResearchAdSpeedUpTime = json.ToJSONInt("research_ad_speedup_time", 0);
		// Each home-screen asset reference is built from a nested object by ToJSONValue; the
		// research one is read from home_research_prefab.
		HomeChallengesAsset = json.ToJSONValue<ServiceAssetPrefabData>("home_challenges_prefab");
		HomeResearchsAsset = json.ToJSONValue<ServiceAssetPrefabData>("home_research_prefab");
		HomeEditDeckAsset = json.ToJSONValue<ServiceAssetPrefabData>("home_editdeck_prefab");
		HomeAdventureAsset = json.ToJSONValue<ServiceAssetPrefabData>("home_adventure_prefab");
		HomeShopAsset = json.ToJSONValue<ServiceAssetPrefabData>("home_shop_prefab");
		HomeArenaAsset = json.ToJSONValue<ServiceAssetPrefabData>("home_arena_prefab");
		HomeGuildWarAsset = json.ToJSONValue<ServiceAssetPrefabData>("home_guildwar_prefab");
		GoogleLeaderboardEnabled = json.ToJSONBool("google_leaderboard_enabled", false);
		MythicRarityTutorialEnabled = json.ToJSONBool("mythic_rarity_tutorial_enabled", false);
		InlineTextIconsAsset = json.ToJSONValue<ServiceAssetPrefabData>("inline_text_icons_prefab");
		// The fallback is 6 * 3600, that is 21600.
		SpecialEventsPopupThreshold = json.ToJSONInt("special_events_popup_time_threshold", 6 * 3600);
		AllowGuildLeaveDuringRumble = json.ToJSONBool("guild_leave_during_rumble", false);
		// GuildUpdateMinutes is read from the ranking_update_minutes key.
		GuildUpdateMinutes = json.ToJSONInt("ranking_update_minutes", 0);
		WinStreaksEnabled = json.ToJSONBool("winstreaks_enabled", false);
		InstantUpgradeHCPerWatt = json.ToJSONFloat("instant_upgrade_hc_per_watt", 1f);
		InstantUpgradeHCPerHeroToken = json.ToJSONFloat("instant_upgrade_hc_per_hero_token", 1f);
		ChallengeUnlockLevel = json.ToJSONInt("challenge_unlock_level", 3);
		MailboxDisabled = json.ToJSONBool("mailbox_disabled", false);
		MailClaimEnabled = json.ToJSONBool("mailclaim_enabled", false);
		MasteryRewardsEnabled = json.ToJSONBool("mastery_rewards_enabled", false);
		// MasteryRewards starts as a new empty list on every call, so it is never null after Map
		// and holds only rewards from this JSON.
		MasteryRewards = new List<ServiceMissionRewardData>();
		// Only the item array inside the mastery_rewards object is read; each entry has its Type
		// set to "item" before being added, whatever the JSON said.
		if(json.HasField("mastery_rewards"))
		{
			List<ServiceMissionRewardData> it = json.GetField("mastery_rewards").ToJSONList<ServiceMissionRewardData>("item");
			it.ForEach(x => { x.Type = "item"; });
			MasteryRewards.AddRange(it);
		}
		OnyxMasteryEnabled = json.ToJSONBool("onyx_mastery_enabled", false);
		MetaCurrencyID = json.ToJSONInt("metacurrency_id", 0);
		SiegeEnabled = json.ToJSONBool("guild_siege_enabled", false);
		MailboxRewardDelay = json.ToJSONInt("mailbox_delay", 0);
		BattleSpeedUnlockLevel = json.ToJSONInt("battle_speed_unlock_level", 2);
		GuildUnlockLevel = json.ToJSONInt("guild_unlock_level", 3);
		// Defaults to true, unlike most flags here.
		AllSkillsAreInstant = json.ToJSONBool("all_skills_are_instant", true);
		// Squad unlock is a rank with fallback 50, while battle speed, guild and challenge unlocks
		// are levels with fallbacks 2, 3 and 3.
		SquadUnlockRank = json.ToJSONInt("squad_unlock_rank", 50);
	}
}
