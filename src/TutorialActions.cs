/// <summary>
/// String names of step actions, compared with a step's Action.Name in TutorialManager.ShowAction.
/// Six of them (SELECT_LEADER, ENTER_NAME, START_MISSION, SHOW_DRAG_HINT, SHOW_IP_INTRO,
/// SHOW_SIEGE_INTRO) are handled there by building a view or starting a mission. Every other name
/// is broadcast as TUTORIAL_ACTION, with the action, for other listeners. The string values, not
/// the constant names, must match the action names in the tutorial data.
/// </summary>
public class TutorialActions
{
	public const string SHOW_COPPA_COMPLIANCE = "showCoppaCompliance";
	/// <summary>
	/// Dims the overlay and opens the leader select view inside it.
	/// </summary>
	public const string SELECT_LEADER = "selectLeader";
	/// <summary>
	/// The name input appears only while the player name is empty or "Player"; otherwise the
	/// manager raises NAME_ENTERED at once, so the step waiting on it still follows.
	/// </summary>
	public const string ENTER_NAME = "enterName";
	/// <summary>
	/// Reads an integer "missionId" argument and turns touch off. On success it navigates to
	/// combat; on failure it turns touch back on and closes the tutorial.
	/// </summary>
	public const string START_MISSION = "startMission";

	public const string SHOW_HAND = "showHand";
	public const string DRAG_CARD = "dragCard";
	/// <summary>
	/// ShowStep waits for the step's longest highlight or arrow delay before running this, so the
	/// highlight views it searches for exist; the hint shows only if both drag and drop views are
	/// found.
	/// </summary>
	public const string SHOW_DRAG_HINT = "showDragHint";

	public const string SELECT_CARD = "selectCard";
	public const string PLAY_SELECTED_CARD = "playSelectedCard";
	public const string PAUSE_COMBAT = "pauseCombat";
	public const string RESUME_COMBAT = "resumeCombat";
	public const string TAP_VICTORY = "tapVictory";

	public const string ENABLE_TOUCH = "enableTouch";
	public const string DISABLE_TOUCH = "disableTouch";

	// quests tutorial
	public const string SHOW_QUESTS_PROMPT = "showQuestsPrompt";
	public const string OPEN_QUESTS = "openQuests";
	public const string GO_TO_QUEST = "goToQuest";

	// research tutorial
	public const string OPEN_RESEARCH = "openResearch";
	public const string TAG_RESEARCH_CARDS = "tagResearchCards";
	public const string SELECT_RESEARCH_CARD_1 = "selectResearchCard1";
	public const string SET_RESEARCH_CARD_2_HIGHLIGHTABLE = "setResearchCard2Highlightable";
	public const string SELECT_RESEARCH_CARD_2 = "selectResearchCard2";
	public const string START_RESEARCH = "startResearch";
	public const string OPEN_RESEARCH_PROGRESS = "openResearchProgress";
	public const string FINISH_RESEARCH = "finishResearch";

	// shop tutorial
	public const string OPEN_SHOP = "openShop";
	public const string BUY_ITEM = "buyItem";

	// upgrade tutorial
	public const string SELECT_CARD_TO_UPGRADE = "selectCardToUpgrade";
	public const string SHOW_UPGRADE_CARD_POPUP = "showUpgradeCardPopup";
	public const string UPGRADE_CARD = "upgradeCard";
	public const string SHOW_FREE_UPGRADE_CARD = "showFreeUpgradeCard";
	public const string GIVE_FREE_UPGRADE_CARD = "giveFreeUpgradeCard";
	
	public const string PUT_FREE_UPGRADE_CARD_IN_INVENTORY = "putFreeUpgradeCardInInventory";


	public const string SHOW_CARD_INFO = "showCardInfo";
	public const string HIDE_CARD_INFO = "hideCardInfo";
	public const string SHOW_RARITY_INFO = "showRarityInfo";
	public const string HIDE_RARITY_INFO = "hideRarityInfo";
	/// <summary>
	/// Reads the "ip" argument and shows the intro view under the overlay.
	/// </summary>
	public const string SHOW_IP_INTRO = "showIPIntro";

	public const string OPEN_PLAYER_PROFILE = "openPlayerProfile";
	public const string OPEN_LEADER_SELECT = "openLeaderSelect";
	public const string SELECT_NEWLY_UNLOCKED_LEADER = "selectNewlyUnlockedLeader";

	public const string HIGHLIGHT_BATTLE_REWARDS = "highlightBattleRewards";
	public const string UNHIGHLIGHT_BATTLE_REWARDS = "unhighlightBattleRewards";

	public const string SHOW_DECK_SELECT_POPUP = "showDeckSelectPopup";
	public const string SELECT_SECOND_DECK = "selectSecondDeck";

	// Guild War
	public const string SHOW_SIEGE_INTRO 	= "showSiegeIntro";
	public const string ADVANCE_SIEGE_INTRO = "advanceSiegeIntro";
	public const string HIDE_SIEGE_INTRO 	= "hideSiegeIntro";
} // end TutorialActions
