/// <summary>
/// Event names that game code passes to TutorialManager.EventTriggered, optionally with a value. A
/// step fires when its trigger's Event equals the name and any Value it sets equals the value, so
/// the string values, not the constant names, must match the tutorial data. The manager itself
/// raises TAP, SCENE_OPEN, TUTORIAL_COMPLETE and NAME_ENTERED.
/// </summary>
public class TutorialEvents
{
	/// <summary>
	/// Raised with no value when the overlay is tapped after its fade-in has finished, so a trigger
	/// on it should leave Value unset or it will never match.
	/// </summary>
	public const string TAP = "tap";
	/// <summary>
	/// Carries the active scene name as its value and is raised on each SCENE_READY broadcast once
	/// the manager has started.
	/// </summary>
	public const string SCENE_OPEN = "sceneOpen";
	/// <summary>
	/// Its value is the finished tutorial's ID as a string, e.g. "3". While a tutorial is active,
	/// this is the only event also tested against other pending tutorials, which lets one tutorial
	/// start right after another ends.
	/// </summary>
	public const string TUTORIAL_COMPLETE = "turorialComplete";
	
	public const string COPPA_COMPLIANCE_CHECK = "coppaComplianceCheck";
	public const string COPPA_COMPLIANCE_COMPLETE = "coppaComplianceComplete";
	/// <summary>
	/// Also raised by the manager itself when the ENTER_NAME action finds a name other than empty
	/// or "Player" already set.
	/// </summary>
	public const string NAME_ENTERED = "nameEntered";
	public const string LEADER_SELECTED = "leaderSelected";
	public const string PLAYER_TURN = "playerTurn";
	public const string HAND_SHOWN = "handShown";
	public const string DRAGGING_CARD = "draggingCard";
	public const string CARD_SELECTED = "cardSelected";
	public const string CARD_HIT = "cardHit";
	public const string HERO_HIT = "heroHit";
	public const string COMBAT_COMPLETE = "combatComplete";
	public const string REWARDS_SCREEN_CLOSED = "rewardsScreenClosed";

	public const string QUESTS_OPENED = "questsOpened";

	// research tutorial
	public const string RESEARCH_OPENED = "researchOpened";
	public const string RESEARCH_CARDS_TAGGED = "researchCardsTagged";
	public const string RESEARCH_CARD_1_SELECTED = "researchCard1Selected";
	public const string RESEARCH_CARD_2_HIGHLIGHTABLE = "researchCard2Highlightable";
	public const string RESEARCH_CARD_2_SELECTED = "researchCard2Selected";
	public const string RESEARCH_STARTED = "researchStarted";
	public const string RESEARCH_IN_PROGRESS = "researchInProgress";
	public const string RESEARCH_PROGRESS_OPEN = "researchProgressOpened";
	public const string RESEARCH_FINISHED = "researchFinished";

	// shop tutorial
	public const string SHOP_OPENED = "shopOpened";
	public const string SHOP_ITEM_PURCHASED = "shopItemPurchased";
	public const string CARD_PACK_OPENED = "cardPackOpened";

	// upgrade tutorial
	public const string CARD_TO_UPGRADE_SELECTED = "cardToUpgradeSelected";
	public const string UPGRADE_CARD_POPUP_OPENED = "upgradeCardPopupOpened";
	public const string UPGRADE_STARTED = "upgradeStarted";
	public const string CARD_UPGRADED = "cardUpgraded";
	public const string TRIGGER_RECYCLE_TUTORIAL = "triggerRecycleTutorial";
	public const string FREE_UPGRADE_CARD_SHOWN = "freeUpgradeCardShown";
	public const string FREE_UPGRADE_CARD_RECEIVED = "freeUpgradeCardReceived";
	public const string CARD_REACHED_MAX_LEVEL = "cardReachedMaxLevel";
	
	// mythics
	public const string MYTHICS_TAB_TAPPED = "mythicsTabTapped";
	public const string TRIGGER_MYTHICS_TUTORIAL = "triggerMythicsTutorial";

	/// <summary>
	/// Like every name here apart from TUTORIAL_COMPLETE, this only advances the active tutorial,
	/// or starts one when none is active.
	/// </summary>
	public const string TRIGGER_MULTIPLE_DECKS_TUTORIAL = "triggerMultipleDecksTutorial";
	public const string DECK_SELECT_POPUP_OPENED = "deckSelectPopupOpened";
	public const string DECK_SELECT_POPUP_CLOSED = "deckSelectPopupClosed";
	
	public const string INVENTORY_OPENED = "inventoryOpened";
	public const string INVENTORY_HAS_EPIC_STONES = "inventoryHasEpicStones";
	public const string INVENTORY_HAS_LEGENDARY_STONES = "inventoryHasLegendaryStones";
	public const string INVENTORY_HAS_MYTHIC_STONES = "inventoryHasMythicStones";

	// focus sources tutorial
	public const string SKILL_PLAYED = "skillPlayed";
	public const string CARD_INFO_SHOWN = "cardInfoShown";
	public const string RARITY_PLAYED = "rarityPlayed";
	public const string RARITY_INFO_SHOWN = "rarityInfoShown";

	public const string MISSION_STARTED = "missionStarted";
	public const string IP_INTRO_SHOWN = "IPIntroShown";

	public const string NEW_LEADER_UNLOCKED = "newLeaderUnlocked";
	public const string PLAYER_PROFILE_OPENED = "playerProfileOpened";
	public const string LEADER_SELECT_OPENED = "leaderSelectOpened";

	// Guild War
	public const string GUILD_WAR_WAITING_FOR_MATCH = "guildWarWaitingForMatch";
	public const string GUILD_WAR_MATCH_IN_PROGRESS = "guildWarMatchInProgress";

	public const string REWARD_DROP_STONE = "rewardDropStones";
	public const string REWARD_DROP_MYTHIC_FRAGMENT = "rewardDropMythicFragments";
	public const string REWARD_DROP_DECK_SLOT = "rewardDropDeckSlot";

	public const string PLATINUM_LEVEL_REACHED = "platinumLevelReached";
	public const string PLATINUM_BATTLE_WON = "platinumBattleWon";
	public const string WIN_STREAK_BEGUN = "winStreakBegun";

	public const string FINAL_FORM_CARD_COMBOS_VIEWED = "finalFormCardCombosViewed";
}
