using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanviMex.Utils;

public class BoardSceneController : MonoBehaviour 
{
	private const int RARITY_TUTORIAL_1_ID = 900;
	private const int RARITY_TUTORIAL_2_ID = 901;
	private const int RARITY_TUTORIAL_3_ID = 902;

	private bool _isWaitingForView = false;

	public GameObject board;

	public GameObject CallToActionPopupPrefab;
	public GameObject OptionsPopupPrefab;
	public GameObject HeroSquadBattlePopupPrefab;

	public VictoryPopup VictoryPopup;
	public DefeatPopup DefeatPopup;
	public LeaderInfoPopup LeaderInfoPopup;


	

	public enum TCombatPhase
	{
		Init = 0,
		Begin = 1,
		Draw = 2,
		Prompt = 3,
		Play = 4,
		Action = 5,
		End = 6,
		Outcome = 7,
		Exit = 8
	}

	// Is the player allowed to touch cards:
	public bool touchEnabled {
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}

	private BoardView boardView;

	private Hashtable cardMap;

	private Vector2 startTouchPos;
	private Vector2 lastTouchPos;
	private bool isDragging = false;

	private ServiceCombatData _combatData;
	private int _currentTurn;
	private TCombatPhase _currentPhase;
	private int _currentPhaseIndex;
	private bool _cardPlayedInCurrentPhase = false;
	private bool _paused;

	private HeroSquadBattlePopup _heroSquadBattlePopup;

	private ServiceCombatTurnData CurrentTurn {
		get {
			// Turns is indexed relative to the first turn number it holds. Example: with
			// Turns[0].Turn = 5 and _currentTurn = 7, the entry read is Turns[2]. A turn before
			// the first entry or past the last one throws.
			int i = _currentTurn - this._combatData.Turns[0].Turn;
			
			return this._combatData.Turns[i];
		}
	}

	private ServiceCombatTurnData LastTurn {
		// Throws when Turns is empty; the phase loop compares against this entry on every turn.
		get { return this._combatData.Turns[this._combatData.Turns.Count - 1]; }
	}

	public bool IsPlayerTurn {
		// Parity of the turn number decides whose turn it is: the attacker acts on odd turns and
		// the defender on even ones. Example: turn 3 belongs to the player when the player
		// attacks, and turn 4 belongs to the player when the player defends. Adding 2 keeps the
		// remainder non-negative for turn -1, so turn -1 gives (−1+2)%2 = 1, an attacker turn.
		get { return (PlayerIsAttacker && (_currentTurn + 2) % 2 != 0) || (!PlayerIsAttacker && (_currentTurn + 2) % 2 == 0); }
	}

	public bool IsEnemyTurn {
		get { return !IsPlayerTurn; }
	}

	public bool PlayerIsAttacker {
		// The player attacks when being host and the host being attacker agree (both true or both
		// false).
		get { return PlayerIsHost == _combatData.HostIsAttacker; }
	}

	public bool PlayerIsHost {
		// HostID is compared as text against the signed-in user ID, so the two formats must match
		// exactly.
		get { return (_combatData.HostID.ToString() == Managers.Authentication.UserID); }
	}

	private int PlayerUID {
		// Leaders use negative UIDs so they never collide with card UIDs: -1 is always the
		// attacker's leader and -2 the defender's. UID 0 is kept for a blank entity that is added
		// in Start.
		get { return (PlayerIsAttacker)? -1 : -2; }
	}

	private int OpponentUID {
		get { return PlayerIsAttacker? -2 : -1; }
	}

	private Dictionary<int, ServiceCombatCardMapData> Entities;
	private ServiceCombatCardMapData PlayerEntity;
	private ServiceCombatCardMapData OpponentEntity;

	private List<ServiceCombatCardMapData> PlayerHand;
	private List<ServiceCombatCardMapData> PlayerBoard;
	private List<ServiceCombatCardMapData> OpponentBoard;

	private int AutoPlayCardUID;

	private bool isResumeBattle;
	private bool surrendered;

	private List<ServiceCombatCardMapData> CurrentPlayerBoard {
		// Resolves to the board of whichever side owns the current turn, not always to the
		// player's board.
		get { return IsPlayerTurn ? PlayerBoard : OpponentBoard; }
	}

	public bool IsWaitingForPlayer
	{
		// True only while a manual player is in the Play phase of their own turn and has not
		// played a card yet.
		get { return !Managers.Player.AutoPilotSetting && IsPlayerTurn && _currentPhase == TCombatPhase.Play && !_cardPlayedInCurrentPhase; }
	}
	
	

	private void Awake()
	{
		//turn off skip setting when entering battle:
		Managers.Player.SkipCombatActions = false;

		Managers.Popup.Add<VictoryPopup>(VictoryPopup.gameObject);
		Managers.Popup.Add<DefeatPopup>(DefeatPopup.gameObject);
		Managers.Popup.Add<LeaderInfoPopup>(LeaderInfoPopup.gameObject);

		// Combat does not start until SCREEN_LOADED fires. Start only sets up the data and the
		// view.
		Messenger.AddListener ("SCREEN_LOADED", OnScreenLoaded);
		
		Messenger<MonoBehaviour>.AddListener("VIEW_READY", onViewReady);
		
		Messenger<int>.AddListener("COMBAT_CARD_SELECTED", OnCardSelected);
		Messenger.AddListener("COMBAT_CARD_UNSELECTED", OnComboReset);
		Messenger<int>.AddListener("COMBAT_CARD_PICKED", OnCardPicked);
		Messenger<int, int>.AddListener("COMBAT_COMBO_SELECTED", OnComboSelected);
		Messenger<int, int, bool>.AddListener("COMBAT_CARD_PLAY", OnCardPlay);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<LanviMex.Data.TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
		Messenger.AddListener("BACK_BUTTON_PRESSED", ShowSurrenderPopup);
		

		Messenger.AddListener("PLAYER_SETTING_UPDATED", OnBattleSpeedUpdated);

	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		
		Messenger<MonoBehaviour>.RemoveListener("VIEW_READY", onViewReady);
		
		Messenger<int>.RemoveListener("COMBAT_CARD_SELECTED", OnCardSelected);
		Messenger.RemoveListener("COMBAT_CARD_UNSELECTED", OnComboReset);
		Messenger<int>.RemoveListener("COMBAT_CARD_PICKED", OnCardPicked);
		Messenger<int, int>.RemoveListener("COMBAT_COMBO_SELECTED", OnComboSelected);
		Messenger<int, int, bool>.RemoveListener("COMBAT_CARD_PLAY", OnCardPlay);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<LanviMex.Data.TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
		Messenger.RemoveListener("BACK_BUTTON_PRESSED", ShowSurrenderPopup);

		Messenger.RemoveListener("PLAYER_SETTING_UPDATED", OnBattleSpeedUpdated);

		// boardView is assigned in Start, so this line throws if the object is destroyed before
		// Start has run.
		boardView.skipActions = false;
		
		if(Managers.Player != null)
		{
			Managers.Player.SkipCombatActions = false;
		}
		
		if(Managers.Sprite != null)
		{
			Managers.Sprite.UnloadSpriteSheet("UI_Battle1");
			Managers.Sprite.UnloadSpriteSheet("Characters1");
		}

	}

	// Use this for initialization
	private void Start () 
	{
		// Load the combat data from CombatManager:

		boardView = board.GetComponent<BoardView>();
		// When previous battle data exists, it is restored into Managers.Combat before CombatData
		// is read below. Health, board cards and hand are then rebuilt from it during Init.
		if(Managers.Combat.PrevBattleData != null)
		{
			Managers.Combat.ResumePreviousBattle();
			isResumeBattle = true;
		}
		_combatData = Managers.Combat.CombatData;

		int PlayerCommanderID = this.PlayerIsAttacker ? this._combatData.AttackCommanderID : this._combatData.DefendCommanderID;
		int PlayerCommanderLevel = this.PlayerIsAttacker ? this._combatData.AttackCommanderLevel : this._combatData.DefendCommanderLevel;
		int OpponentCommanderID = this.PlayerIsAttacker ? this._combatData.DefendCommanderID : this._combatData.AttackCommanderID;
		int OpponentCommanderLevel = this.PlayerIsAttacker ? this._combatData.DefendCommanderLevel : this._combatData.AttackCommanderLevel;
		this.Entities = new Dictionary<int, ServiceCombatCardMapData>();
		this.PlayerEntity = new ServiceCombatCardMapData(this.PlayerUID, PlayerCommanderID, PlayerCommanderLevel, this._combatData.PlayerMaxHealth, Managers.Player.PlayerName);
		this.OpponentEntity = new ServiceCombatCardMapData(this.OpponentUID, OpponentCommanderID, OpponentCommanderLevel, this._combatData.EnemyMaxHealth, this._combatData.EnemyName);
		this.PlayerHand = new List<ServiceCombatCardMapData>();
		this.PlayerBoard = new List<ServiceCombatCardMapData>();
		this.OpponentBoard = new List<ServiceCombatCardMapData>();
		// The keys are the leader UIDs -1 and -2, plus 0. The 0 entry keeps Entities lookups
		// working for UID 0, because a blank UID is used as the second card of a single play.
		this.Entities.Add(this.PlayerEntity.CardUID, this.PlayerEntity);
		this.Entities.Add(this.OpponentEntity.CardUID, this.OpponentEntity);
		this.Entities.Add(0, new ServiceCombatCardMapData(0, 0, 0));

		// set the file version when entering the battle scene in order for not to call analytics unnecessarily
		// home scene is the updatable scene where achievement manager can be called
		Managers.Achievement.SetProgressCheckpointForAllAchievements();

		int deckSize = this.PlayerIsAttacker ? this._combatData.AttackerDeckSize : this._combatData.DefenderDeckSize;
		// BattleType == 11 is Guild Revenge / Speed Attack
		LanviMex.Data.Campaign campaign = _combatData.MissionID == 0 || _combatData.BattleType == 9 || _combatData.BattleType == 10 || _combatData.BattleType == 11 ?
			null : Managers.Mission.GetCampaign(Managers.Mission.UnlockedMissionData(_combatData.MissionID).CampaignID);
		this.boardView.initialize(this.PlayerEntity, this.OpponentEntity, deckSize, this._combatData.EnemySize,
			campaign, this._combatData.TerrainBundleID, this._combatData.TerrainImage, this._combatData.BackgroundImage, this._combatData.SkyImage);

		// The hand stays locked until DoPhasePlay opens it on the player's own turn.
		this.boardView.HandEnabled = false;
		this.boardView.updateBGEffects(this._combatData.BattlegroundEffects);

		if (isResumeBattle)
		{
			// On resume both leaders' health comes from the stored attacker and defender values.
			// This is done because the health of the entities built above starts from the maximum
			// health.
			List<ServiceCombatStatusData> list = new List<ServiceCombatStatusData>();
			list.Add(new ServiceCombatStatusData(this.PlayerEntity.CardUID, "health",
				this.PlayerIsAttacker ? this._combatData.AttackerHealth : this._combatData.DefenderHealth, string.Empty));
			this.boardView.UpdateCardStatus(list , this.PlayerEntity.CardUID);
			list = new List<ServiceCombatStatusData>();
			list.Add(new ServiceCombatStatusData(this.OpponentEntity.CardUID, "health",
				this.PlayerIsAttacker ? this._combatData.DefenderHealth : this._combatData.AttackerHealth, string.Empty));
			this.boardView.UpdateCardStatus(list, this.OpponentEntity.CardUID);
		}

		if (!Managers.Player.AutoPilotSetting)
		{
			// Skip is available only while autopilot is on. toggleAutoPilot re-evaluates it.
			boardView.DisableSkipButton(true);
		}

		if (_combatData.TerrainBundleID > 0)
		{
			StartCoroutine(PreloadBundle(_combatData.TerrainBundleID));
		}

		//hide heroic squad button if no active event or not unlocked or not active in battle data:
		if (Managers.Events.CurrentHeroSquadEvent == null || !Managers.HeroTraining.IsSquadUnlocked() || !_combatData.HeroSquadBonusActive)
		{
			boardView.DisableHeroSquadButton(true);
		}
	}

	private void OnScreenLoaded()
	{
		// turn off auto Achievement autoShow so Achievement popup is not shown in battle
		Managers.Achievement.AutoShowCompleted = false;

		Messenger.Broadcast("SCENE_READY");
		StartCoroutine(StartRoutine());
	}

	private IEnumerator StartRoutine() 
	{
		this.touchEnabled = false;

		StartCombat();
		
		yield break;
	}


	// Update is called once per frame
	private void Update() 
	{
	}

	private void onViewReady(MonoBehaviour view) 
	{
		// Ignores readiness events from other views, and ignores repeats when nothing is waiting.
		if(view != boardView || !_isWaitingForView) return;
		
		_isWaitingForView = false;
		StartPhaseLoop();
	}

	private void EndTutorial()
	{
		//if any of the rarity tutorials is complete, complete all of them.
		if (Managers.Tutorial.IsTutorialComplete(RARITY_TUTORIAL_1_ID) || Managers.Tutorial.IsTutorialComplete(RARITY_TUTORIAL_2_ID)
			|| Managers.Tutorial.IsTutorialComplete(RARITY_TUTORIAL_3_ID))
		{
			// Completing all three together keeps them from being shown again once any one of them
			// is done.
			Managers.Tutorial.AutoCompleteTutorial(RARITY_TUTORIAL_1_ID);
			Managers.Tutorial.AutoCompleteTutorial(RARITY_TUTORIAL_2_ID);
			Managers.Tutorial.AutoCompleteTutorial(RARITY_TUTORIAL_3_ID);
		}
	}


	private void OnTutorialAction(LanviMex.Data.TutorialAction action)
	{
		switch (action.Name)
		{
		case "showHand":

			boardView.ExpandHand();

			break;
		case "dragCard":
			StartCoroutine(OnTutorialDragCard(action));
			break;
		case "selectCard":
			StartCoroutine(OnTutorialSelectCard(action));
			break;
		case "playSelectedCard":

				if(Managers.Player.UsingBattlefieldCombos)
				{
					//for combo battles don't automatically release the card just play it
					int uid1 = int.Parse(action.Args["uid1"]);
					int uid2 = int.Parse(action.Args["uid2"]);

					// With a second UID of 0 the card is played on its own at once. Otherwise
					// releasing the first card hands off to the combo flow.
					if(uid2 == 0)
						Messenger<int,int,bool>.Broadcast("COMBAT_CARD_PLAY", uid1, uid2, false);
					else
						boardView.ReleaseCard(uid1);
				}
				else//old 2013 mode just play card
					boardView.PlayCard();
			
			break;
		case "pauseCombat":
			PausePhaseLoop();
			break;
		case "resumeCombat":
			StartPhaseLoop();
			break;
		case "showCardInfo":
			boardView.ShowCardInfoForSkillsTutorial();
			break;
		case "hideCardInfo":
			boardView.HideCardInfoForSkillsTutorial();
			break;
		case "showRarityInfo":
			boardView.ShowRarityInfoForTutorial();
			break;
		case "hideRarityInfo":
			boardView.HideRarityInfoForTutorial();
			break;
		case "enableTouch":
			touchEnabled = true;
			break;
		case "disableTouch":
			touchEnabled = false;
			break;
		}
	}

	private IEnumerator OnTutorialSelectCard(LanviMex.Data.TutorialAction action)
	{
		if(Managers.Player.UsingBattlefieldCombos)
		{
			yield return StartCoroutine(boardView.MoveSelectedCardToCenter(int.Parse(action.Args["uid"])));
		}
		else
		{
			yield return StartCoroutine(boardView.SelectCard(int.Parse(action.Args["uid"])));
		}
	}

	private IEnumerator OnTutorialDragCard(LanviMex.Data.TutorialAction action)
	{
		int uid = int.Parse(action.Args["uid"]);
		// The hand is lowered first. The short wait gives the lowering time to start before the
		// drag begins and before the tutorial is told the card is being dragged.
		boardView.LowerHand(2f, uid);

		yield return new WaitForSeconds(0.1f);

		boardView.DragCard(uid);
		
		Managers.Tutorial.EventTriggered("draggingCard");
	}

	private void StartCombat()
	{
		_currentPhase = TCombatPhase.Init;
		// By default the turn counter starts at the first server turn. A positive resumeTurn
		// overrides that start. DoPhaseBegin increments the counter before any turn is read.
		_currentTurn = this._combatData.Turns[0].Turn;

		if (_combatData.resumeTurn > 0)
		{
			_currentTurn = _combatData.resumeTurn;
		}

		if(!Managers.Tutorial.IsActive)
		{
			// While a tutorial is active, touch stays off until a tutorial action enables it.
			touchEnabled = true;
		}
		
		StartCoroutine(RunPhaseLoop());
	}

	private void OnPlayCardResponse(PlayCardResponse response)
	{
		OnUpdateCombat(response.BattleData);
	}

	private void OnUpdateCombat(ServiceCombatData combatData)
	{
		this._combatData = combatData;
		// Unpausing here resumes the phase loop that DoPhasePlay paused while it waited for the
		// server's answer to a play.
		_paused = false;
	}
	
	private void OnComboReset()
	{
		AutoPlayCardUID = 0;
	}

	private void OnCardSelected(int cardUID)
	{
		// UID 0 means the selection was cleared, so any pending auto-combo partner is dropped.
		if (cardUID == 0)
		{
			AutoPlayCardUID = 0;
		}
		else
		{
			ServiceCombatCardMapData entity = this.Entities[cardUID];
			List<int> comboAvailableUIDs = new List<int>();
			List<int> comboUnavailableUIDs = new List<int>();
			List<int> noComboUIDs = new List<int>();

			foreach (ServiceCombatCardMapData cardData in this.PlayerHand)
			{
				// Each other card in the hand is sorted into one of three groups: combo owned,
				// combo known but not owned, or no combo. Only the owned group stays playable.
				if (entity.CardUID == cardData.CardUID) continue;

				LanviMex.Data.Combo combo = Managers.Combo.GetComboResult(entity.CardID, cardData.CardID);
				if (combo != null)
				{
					// Player has combo:
					if (Managers.Combo.IsComboInInventory(combo))
					{
						comboAvailableUIDs.Add(cardData.CardUID);
					}
					// Player does not have the combo:
					else
					{
						comboUnavailableUIDs.Add(cardData.CardUID);
					}
				}
				// The combo does not exist for these 2 cards:
				else
				{
					noComboUIDs.Add(cardData.CardUID);
				}
			}
			
			// Show last played combo result:
			boardView.DisplayComboResult(null);
			// Enable cards with matching combo:
			boardView.EnableCardsInHand(comboAvailableUIDs);
			// Visually mark cards with and without matching combos:
			boardView.ShowComboStatusBannerForCardsInHand(cardUID, comboAvailableUIDs, comboUnavailableUIDs, noComboUIDs);
			
			// Auto select combo if on auto play:
			if (AutoPlayCardUID == 0 && Managers.Player.AutoComboSetting)
			{
				// The partner chosen is the one whose combo with this card, among the server's
				// available combos, has the highest power. Ties keep the first one found. A power
				// of 0 or lower never qualifies, so comboUID stays 0 and no partner is picked.
				int comboPower = 0;
				int comboUID = 0;
				foreach (ServiceComboCardData combo in _combatData.AvailableCombos)
				{
					if(combo.ComboCard1UID == cardUID || combo.ComboCard2UID == cardUID)
					{
						if(combo.Stats.Power > comboPower)
						{
							comboPower = combo.Stats.Power;
							comboUID = (combo.ComboCard1UID == cardUID)? combo.ComboCard2UID : combo.ComboCard1UID;
						}
					}
				}

				if(comboUID > 0)
				{
					AutoPlayCardUID = comboUID;
					StartCoroutine(boardView.SelectCard(comboUID));
				}
			}
		}						
	}

	private void OnCardPicked(int cardUID)
	{
		ServiceCombatCardMapData entity = this.Entities[cardUID];
		
		List<int> comboAvailableUIDs = new List<int>();
		List<int> comboUnavailableUIDs = new List<int>();
		List<int> noComboUIDs = new List<int>();
		// The picked card itself goes into the enabled list so it stays playable next to its combo
		// partners.
		comboAvailableUIDs.Add(entity.CardUID);

		foreach (ServiceCombatCardMapData cardData in this.PlayerHand)
		{
			if (entity.CardUID == cardData.CardUID) continue;
			
			LanviMex.Data.Combo combo = Managers.Combo.GetComboResult(entity.CardID, cardData.CardID);

			if (combo != null)
			{
				// Player has combo:
				if (Managers.Combo.IsComboInInventory(combo))
				{
					comboAvailableUIDs.Add(cardData.CardUID);
				}
				// Player does not have the combo:
				else
				{
					comboUnavailableUIDs.Add(cardData.CardUID);
				}
			}
			else
			{
				noComboUIDs.Add(cardData.CardUID);
			}
		}

		// Enable cards with matching combo:
		boardView.EnableCardsInHand(comboAvailableUIDs);
		// Visually mark cards with and without matching combos:
		boardView.ShowComboStatusBannerForCardsInHand(cardUID, comboAvailableUIDs, comboUnavailableUIDs, noComboUIDs);
	}

	private void OnComboSelected(int cardUID, int cardUID2)
	{
		ServiceCardData comboData = null;
		comboData = Managers.Combat.GetComboResult(cardUID, cardUID2);
		
		boardView.DisplayComboResult(comboData);
	}

	private void OnCardPlay(int cardUID, int cardUID2, bool autoplay)
	{
		AutoPlayCardUID = 0;
		boardView.HandEnabled = false;
		// This marks the card as played so IsWaitingForPlayer turns false. NextPhase clears the
		// flag again.
		_cardPlayedInCurrentPhase = true;
		ServiceCardData cardData;
		// Attempting to play a combo:
		if (cardUID != 0 && cardUID2 != 0)
		{
			cardData = Managers.Combat.GetComboResult(cardUID, cardUID2);
		}
		// Playing single card:
		else
		{
			// When only one UID is non-zero, that single card is played. The animation starts at
			// the same moment as the server request, and the loop stays paused until
			// OnPlayCardResponse arrives.
			cardData = (cardUID != 0) ?
				this.Entities[cardUID] :
				this.Entities[cardUID2];
		}

		// Play animation of played card:
		StartCoroutine(boardView.PlayComboResultCard(cardData, cardUID, cardUID2));
		// Play card, get response, and move on:
		Managers.Combat.PlayCard(cardUID, cardUID2, OnPlayCardResponse);
	}

	private void OnOutcomeConfirmed(TScreen nextScreen, Dictionary<string, string> screenParams=null)
	{
		touchEnabled = false;

		// Award achievements:
		if (_combatData.IsWinner)
		{
			// Used by influencer ad to limit guys who win 5 battles to see ad:
			// (number of battles won in a row)
			int reviewWin = PlayerPrefs.GetInt("review_wins");
			// This count of consecutive wins is kept in PlayerPrefs across sessions and is reset
			// to 0 on any loss.
			PlayerPrefs.SetInt("review_wins", ++reviewWin);
			
			// After battle:
			if (_combatData.MissionExists)
			{

				//show story outro if available and not shown yet, do this after popups because we dont want those popups to show up
				//right before entering story screen AND we wnat to show tutorial popup as a priority, after they are shown we show
				//outro popup.
				if(Managers.Mission.IsUnseenMissionOutro(_combatData.MissionID))
				{
					LanviMex.Data.Mission mission = Managers.Mission.GetMission(_combatData.MissionID);
					//show outro speech or mark it as seen, happens when missions doesnt have outro speech but needs to be marked as seen.
					if (mission != null && mission.OutroSpeech != null)
					{
						if (screenParams == null)
							screenParams = new Dictionary<string, string>();

						// Passing the outro to the next screen lets that screen show it after the
						// post-battle popups. Missions without an outro are marked as seen here so
						// they are not checked again.
						screenParams.Add("PARAM_OUTRO", _combatData.MissionID.ToString());
					}
					else
					{
						Managers.Mission.MarkSeenMissionOutro(_combatData.MissionID);
					}
				}

				Managers.Achievement.recordChapterComplete(Managers.Mission.CompleteCampaignCount);
				// PvE Leaderboard
				Managers.Achievement.recordPveLeaderboard(Managers.Player.UserData.PvEWins);
			}
			// After PVP:
			else if (_combatData.IsArenaBattle)
			{
				Managers.Achievement.recordPvPRank(Managers.Player.ArenaLevel);
				Managers.Achievement.recordPvPRankLeaderboard();
				// PVP Leaderboard
				Managers.Achievement.recordPvpLeaderboard(Managers.Player.ArenaWins);
			}
		}
		else
		{
			PlayerPrefs.SetInt("review_wins", 0);
		}
		
		NavigateTo(nextScreen, screenParams);
	}
	
	private void NavigateTo(TScreen nextScreen, Dictionary<string, string> screenParams = null, bool force = false)
	{
		Managers.Screen.NavigateTo(nextScreen, screenParams, force);
	}

	private void AutoPlay()
	{
		// Expects the server to provide at least two autoplay UIDs. Either one may be 0 to mean a
		// single card.
		OnCardPlay(_combatData.AutoplayCardIds[0], _combatData.AutoplayCardIds[1], true);
	}

	private IEnumerator RunPhaseLoop()
	{
		// Don't start until board view is ready and popups are closed

		_paused = false;
		_isWaitingForView = false;


		// Each pass runs one phase step. While a popup is open, the loop is paused, or the view is
		// busy, it waits a frame and tries again. The loop ends only when the phase becomes Exit.
		while(true)
		{
			if (_currentPhase == TCombatPhase.Exit)
			{
				yield break;
			}

			// Wait until board view is ready
			//after battle is over and animations arent over yet
			if(!Managers.Popup.popupIsOpen && !_paused && boardView.isReady)
			{
				yield return StartCoroutine(DoCurrentPhase());
			}
			else
			{
				yield return null;
			}
		}
	}

	private IEnumerator PreloadBundle(int BundleID)
	{
		if(BundleID > 0 && !Managers.Assets.isBundleLoaded(BundleID))
		{
			Debug.Log("Preloading Bundle " + BundleID);
			Managers.Assets.loadBundle(BundleID);
			
			yield return StartCoroutine(Managers.Assets.WaitForLoading());
		}
	}
	
	private IEnumerator Preload()
	{
		//preload audio files for actions of cards on the board (attack etc):
		foreach (ServiceCombatDrawData draw in CurrentTurn.Draws)
		{
			//get card data for the drawn card
			ServiceCombatCardMapData entity = Managers.Combat.GetCombatCardData(draw.CardUID);
			
			//preload audio
			foreach (ServiceSkillData skill in entity.Stats.Skills)
			{
				//get skill from its ID:
				LanviMex.Data.SkillType cb_skill = Managers.Card.GetSkillTypeByID(skill.SkillID);
				
				//double-check a valid skill is returned:
				if (cb_skill != null && cb_skill.Sound != LanviMex.Data.SkillType.NONE_STRING && cb_skill.Sound != "-")
				{
					//preload audio file if not already:
					if (!Managers.Audio.isPreLoaded(cb_skill.Sound))
					{
						P31Debug.Log("	Preloading SFX " + cb_skill.Sound);
						yield return StartCoroutine(Managers.Audio.PreLoadSFX(cb_skill.Sound));
					}
				}
			}
		}
		
		//prelaod audio for cards played in this turn:
		foreach (ServiceCombatPlayData play in CurrentTurn.Plays)
		{
			ServiceCombatCardMapData entity = new ServiceCombatCardMapData(0, 0, 0);
			
			// A UID already in Entities is looked up in the hand. If the card is on a board rather
			// than in the hand, Find returns null.
			if(Entities.ContainsKey(play.CardUID))
			{
				entity = PlayerHand.Find(x => x.CardUID == play.CardUID);
			}
			else
			{
				entity = Managers.Combat.GetCombatCardData(play.CardUID);
			}
			
			//preload audio
			foreach (ServiceSkillData skill in entity.Stats.Skills)
			{
				//get skill from its ID:
				LanviMex.Data.SkillType cb_skill = Managers.Card.GetSkillTypeByID(skill.SkillID);
				
				//double-check a valid skill is returned:
				if (cb_skill != null && cb_skill.Sound != LanviMex.Data.SkillType.NONE_STRING && cb_skill.Sound != "-")
				{
					//preload audio file if not already:
					if (!Managers.Audio.isPreLoaded(cb_skill.Sound))
					{
						P31Debug.Log("	Preloading SFX " + cb_skill.Sound);
						yield return StartCoroutine(Managers.Audio.PreLoadSFX(cb_skill.Sound));
					}
				}
			}
		}
	}
	
	
	private void StartPhaseLoop()
	{
		_paused = false;
	}

	private void PausePhaseLoop()
	{
		_paused = true;
	}

	private void NextPhase()
	{
		switch (_currentPhase)
		{
		case TCombatPhase.Init:
			_currentPhase = TCombatPhase.Begin;
			break;
		// End loops back to Begin. Only DoPhaseEnd and a surrender move the phase to Outcome,
		// which leads on to Exit.
		case TCombatPhase.Begin:
			_currentPhase = TCombatPhase.Draw;
			break;
		case TCombatPhase.Draw:
			_currentPhase = TCombatPhase.Prompt;
			break;
		case TCombatPhase.Prompt:
			_currentPhase = TCombatPhase.Play;
			break;
		case TCombatPhase.Play:
			_currentPhase = TCombatPhase.Action;
			break;
		case TCombatPhase.Action:
			_currentPhase = TCombatPhase.End;
			break;
		case TCombatPhase.End:
			_currentPhase = TCombatPhase.Begin;
			break;
		case TCombatPhase.Outcome:
			_currentPhase = TCombatPhase.Exit;
			break;
		case TCombatPhase.Exit:
			break;
		}

		// Every phase change resets the action index and the played-card flag.
		_currentPhaseIndex = 0;
		_cardPlayedInCurrentPhase = false;
	}

	public IEnumerator DoCurrentPhase()
	{
		// Overwrite current phase with Outcome if surrended:
		if(surrendered)
		{
			_currentPhase = TCombatPhase.Outcome;
		}

		switch (_currentPhase)
		{
		case TCombatPhase.Init:
			yield return StartCoroutine(DoPhaseInit());
			break;
		case TCombatPhase.Begin:
			yield return StartCoroutine(DoPhaseBegin());
			break;
		case TCombatPhase.Prompt:
			yield return StartCoroutine(DoPhasePrompt());
			break;
		case TCombatPhase.Draw:
			yield return StartCoroutine(DoPhaseDraw());
			break;
		case TCombatPhase.Play:
			yield return StartCoroutine(DoPhasePlay());
			break;
		case TCombatPhase.Action:
			yield return StartCoroutine(DoPhaseAction());
			break;
		case TCombatPhase.End:
			yield return StartCoroutine(DoPhaseEnd());
			break;
		case TCombatPhase.Outcome:
			yield return StartCoroutine(DoPhaseOutcome());
			break;
		}
	}

	private IEnumerator DoPhaseInit()
	{
		//allow tutorial events to happen at the start of battle
		bool tutorialTriggered = Managers.Tutorial.EventTriggered("missionStarted", Managers.Mission.LastMissionID.ToString());

		if (tutorialTriggered)
		{
			// A tutorial that fires at mission start pauses the loop. Init then runs again once
			// the tutorial resumes the combat.
			PausePhaseLoop();
			yield return null;
		}
		else
		{
			// Surrender is blocked while the board drops in and, on resume, while cards are
			// rebuilt.
			boardView.DisableSurrenderButton(true);

			//if coming from bundled scene then dont wait for the time boarddrop comes after heroundle , but if coming from map (in game scene) show battle afte some seconds to let ingame map animations finish first
			if (Managers.Screen.PreviousScreen != TScreen.Map)
			{
				yield return new WaitForSeconds(0.5f);
			}

			yield return StartCoroutine(boardView.BoardDrop());

			if (isResumeBattle)
			{
				yield return StartCoroutine(ResumeBattleAddCards());
			}

			boardView.DisableSurrenderButton(false);
			NextPhase();
		}
	}

	private IEnumerator DoPhaseBegin()
	{
		// The turn advances before any turn data is read, which is why the start value is one less
		// than the first turn played.
		_currentTurn++;

		yield return StartCoroutine(Preload());
		
		if (this.CurrentTurn.HasBeginData)
		{
			boardView.UpdateCardStatus(CurrentTurn.BeginData);
		}

		// Reduce wait time of all waiting cards:

		if (CurrentTurn.HasUpkeepData)
		{
			boardView.UpdateCardStatus(CurrentTurn.UpkeepData);
		}

		List<int> activateCards = new List<int>();
		foreach (ServiceCombatCardMapData entity in CurrentPlayerBoard)
		{
			// Only the side whose turn it is counts down. A card whose wait reaches exactly 0 is
			// activated. Cards already at 0 are left alone.
			if (entity.Status["wait"].StatusValue > 0)
			{
				entity.Status["wait"].StatusValue--;
				if (entity.Status["wait"].StatusValue == 0)
				{
					activateCards.Add(entity.CardUID);
				}
			}
		}
		if (activateCards.Count > 0)
		{
			boardView.activateCards(activateCards);
		}

		NextPhase();
	}

	private IEnumerator DoPhaseDraw()
	{
		string msg = "Draw: ";
		foreach (ServiceCombatDrawData draw in CurrentTurn.Draws)
		{
			msg += draw.CardUID + ", ";
		}
		
		// At the start of each manual player turn a skip requested earlier is cleared.
		if(IsPlayerTurn && !Managers.Player.AutoPilotSetting)
		{
			//clear skip setting at start of players turn:
			boardView.skipActions = false;
			//also set skip setting pref to false, this is set later on in battle data for bot battles:
			Managers.Player.SkipCombatActions = false;
		}

		// Drawn cards are added to the hand only on the player's turn. Entities.Add throws if a
		// drawn UID is already present.
		if (CurrentTurn.HasDraws && IsPlayerTurn)
		{
			List<ServiceCombatCardMapData> cards = new List<ServiceCombatCardMapData>();
			foreach (ServiceCombatDrawData draw in CurrentTurn.Draws)
			{
				// Get stats about those cards:
				ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(draw.CardUID);
				// Add to local data map:
				Entities.Add(card.CardUID, card);
				// Add to hand:
				PlayerHand.Add(card);
				// Add to list to be dealt:
				cards.Add(card);
			}
			
			yield return StartCoroutine(boardView.DealCards(cards));

			NextPhase();
		}
		else if (IsPlayerTurn)
		{
			// With nothing drawn on the player's turn, the hand is still shifted and held for a
			// moment for pacing.
			yield return StartCoroutine(boardView.ShiftCardsInHand(-1));
			yield return new WaitForSeconds(1f);
			NextPhase();
		}
		else
		{
			NextPhase();
		}
	}

	private IEnumerator DoPhasePrompt()
	{
		Debug.Log("Turn: " + _currentTurn);
		
		// The turn prompt is skipped for empty turns, except on the last turn, where the player
		// may need to act.
		if (CurrentTurn.HasDraws || CurrentTurn.HasPlays || CurrentTurn.HasActions || _currentTurn == LastTurn.Turn)
		{
			if (IsPlayerTurn)
			{
				yield return StartCoroutine(boardView.ShowPlayerTurnPrompt());
			}
			else
			{
				yield return StartCoroutine(boardView.ShowOpponentTurnPrompt());
			}
			
			NextPhase();
		}
		else
		{
			NextPhase();
		}
	}

	private IEnumerator DoPhasePlay()
	{
		
		// Show other player plays:
		string msg = "Play ";
		foreach (ServiceCombatPlayData play in CurrentTurn.Plays)
		{
			msg += "UID=" + play.CardUID + " Pos=" + play.FieldOrder + ", ";
		}
		
		if (CurrentTurn.HasPlays)
		{
			foreach (ServiceCombatPlayData play in CurrentTurn.Plays)
			{
				
				ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(play.CardUID);

				// A card seen before, for example from the hand, is reused so that state changes
				// reach the same object.
				if(!Entities.ContainsKey(card.CardUID))
				{
					Entities.Add(card.CardUID, card);
				}
				else
				{
					card = Entities[card.CardUID];
				}

				card.SetStatus(play.Status);

				CurrentPlayerBoard.Add(card);

				//check for slow skill and set status timer:
				int Slow = Managers.Card.getCardSkillValue(card, "slow");
				// The wait time is the card's slow value plus 1, because DoPhaseBegin counts it
				// down once before the card can act. Example: slow 2 gives a wait of 3. A cooldown
				// of 0 or more from the server replaces it.
				card.Status["wait"] = new ServiceCombatStatusData(card.CardUID, "wait", Slow + 1, string.Empty);
				if(play.Cooldown >= 0)
				{
					card.Status["wait"].StatusValue = play.Cooldown; //for rejoining battle the cooldown status is given explictly by server
				}
				
				yield return StartCoroutine(boardView.ShowCardPlay(card, IsEnemyTurn, play.FieldOrder));

				//if slow is 0 then activate card after summon effect is done
				if(card.Status["wait"].StatusValue == 0)
				{
					boardView.activateCards(new List<int>( new int[]{card.CardUID} ));
				}
			}

			NextPhase();
		}
		else if (IsPlayerTurn && !_combatData.HasOutcome && _currentTurn == LastTurn.Turn)
		{
			_paused = true;

			if (Managers.Player.AutoPilotSetting)
			{
				if(boardView.skipActions)
				{
					// Under autopilot with skip on, no card is chosen locally and the server is
					// asked to skip instead.
					Managers.Combat.SkipPlayCard(OnPlayCardResponse);
				}
				else
				{
					boardView.HandEnabled = false;
					AutoPlay();
				}
			}
			else
			{
				boardView.HandEnabled = true;

				boardView.ExpandHand();

				if(Managers.Tutorial.IsActive)
				{
					yield return new WaitForSeconds(.2f);
					Managers.Tutorial.EventTriggered("playerTurn");
				}
			}
		}
		else
		{
			NextPhase();
		}
	}

	private void InjectActions()
	{
	}
	
	private IEnumerator DoPhaseAction()
	{
		// Each call handles one action and advances the index, so the loop can pause between
		// actions.
		if (_currentPhaseIndex == 0)
		{
			InjectActions();
		}

		if (_currentPhaseIndex < CurrentTurn.Actions.Count)
		{
			ServiceCombatActionData action = CurrentTurn.Actions[_currentPhaseIndex];
			ServiceCombatActionData previousAction = (_currentPhaseIndex == 0) ? null : CurrentTurn.Actions[_currentPhaseIndex - 1];
			ServiceCombatCardMapData card = this.Entities[action.CardUID];
			// Slow and fast actions apply only to cards on the board of the side whose turn it is.
			// Any other card only advances the index.
			if ((action.SkillID != "slow" && action.SkillID != "fast") || this.CurrentPlayerBoard.Contains(card))
			{
				// In some circumstances, attack actions appear. Let's not let that happen:
				if (action.SkillID == "0" && action.CardUID > 0 && !this.CurrentPlayerBoard.Contains(card))
				{
					// A basic attack ("0") by a card not on the active board is shown as a
					// counter.
					action.SkillID = "counter";
					action.Instant = false;
				}
				// TrampleEntity is looked up here but never read in the steps that follow.
				ServiceCombatCardMapData TrampleEntity = this.Entities[IsEnemyTurn ? PlayerUID : OpponentUID];
				foreach (int TargetUID in action.Targets)
				{
					ServiceCombatCardMapData entity = this.Entities[TargetUID];
					switch (action.SkillID)
					{
					case "fast":
						// Shorten wait time so card can be played on next turn:
						entity.Status["wait"].StatusValue = 0;
						boardView.activateCards(new List<int>( new int[]{ TargetUID }));
						break;
					}
				}

				//Instant actions: when the main action is done, all instant actions are performed immediately (in the same time) not
				//waiting for the other actions to finish their animations.
				if (action.SkillID == "0")
				{
					// Don't yield the main action's animation:
					StartCoroutine(boardView.CardAction(action, previousAction));

					bool waitForAnimation = true;
					//if card has instant action play it immediately, other wise wait for the other actions to finish
					foreach (ServiceCombatActionData instantAction in CurrentTurn.Actions)
					{
						if (instantAction.CardUID == action.CardUID && instantAction.Instant)
						{
							//wait for the first instant action of each card so that action doesnt activate while its summon animation is still playing
							if (waitForAnimation)
							{
								waitForAnimation = false;
								yield return StartCoroutine(boardView.CardAction(instantAction, null));
							}
							else
							{
								//dont wait, the rest of instant actions will be triggered after the first one source code from (boardView.CardAction)
								StartCoroutine(boardView.CardAction(instantAction, null));
							}
						}
					}
				}
				else if(!action.Instant)
				{
					yield return StartCoroutine(boardView.CardAction(action, previousAction));
				}
			}
			_currentPhaseIndex++;
		}
		else
		{
			NextPhase();
		}
	}

	private IEnumerator DoPhaseEnd()
	{
		// Remove attacker cards from play:
		ServiceCombatCardMapData entity;
		// Removed cards may belong to either side, so both boards are checked.
		foreach (int TargetUID in CurrentTurn.AttackRemovals)
		{
			entity = Entities[TargetUID];
			if (OpponentBoard.Contains(entity))
			{
				OpponentBoard.Remove(entity);
			}
			else if (PlayerBoard.Contains(entity))
			{
				PlayerBoard.Remove(entity);
			}
			boardView.RemoveCard(TargetUID);
		}

		// Remove defender cards from play:
		foreach (int TargetUID in CurrentTurn.DefendRemovals)
		{
			entity = Entities[TargetUID];
			if (OpponentBoard.Contains(entity))
			{
				OpponentBoard.Remove(entity);
			}
			else if (PlayerBoard.Contains(entity))
			{
				PlayerBoard.Remove(entity);
			}
			boardView.RemoveCard(TargetUID);
		}

		// The result is shown on the last turn, or early once skip is active, but only if an
		// outcome exists.
		if (_currentTurn == LastTurn.Turn || boardView.skipActions)
		{
			if (_combatData.HasOutcome)
			{
				// The loser's leader dies before the winner's victory plays. The victory is not
				// awaited.
				yield return StartCoroutine(boardView.HeroDeath(_combatData.IsWinner ? OpponentUID : PlayerUID));
				StartCoroutine(boardView.HeroVictory(_combatData.IsWinner ? PlayerUID : OpponentUID));
				_currentPhase = TCombatPhase.Outcome;
				yield break;
			}
		}

		if (CurrentTurn.HasEndData)
		{
			boardView.UpdateCardStatus(CurrentTurn.EndData);
		}

		// The CombatAutoShift setting decides how the remaining cards are re-laid out after
		// removals.
		yield return StartCoroutine(boardView.ArrangeBoard(Managers.Player.ConfigData.CombatAutoShift));
		
		NextPhase();
	}

	private IEnumerator DoPhaseOutcome()
	{	
		// Wait for a few seconds so the drama can die down:
		yield return new WaitForSeconds(1.5f);
		
		// Get rewards data:
		ServiceRewardData rewards = _combatData.HasRewards ? _combatData.Rewards[0] : new ServiceRewardData();
		
		// Content affected by battle outcome:
		if (_combatData.IsWinner)
		{
			// Play win music:
			StartCoroutine(Managers.Audio.StopMusicAfterDelay(0.6f));
			StartCoroutine(Managers.Audio.PlaySoundWithDelay("Music/stg_kongregate_lanvimex_win", false, 0.6f));
			StartCoroutine(Managers.Audio.PlayDefaultMusicWithDelay(5.1f));
		}
		else
		{
			// Play defeated music:
			StartCoroutine(Managers.Audio.StopMusicAfterDelay(0.6f));
			StartCoroutine(Managers.Audio.PlaySoundWithDelay("Music/stg_kongregate_lanvimex_lose", false, 0.6f));
			StartCoroutine(Managers.Audio.PlayDefaultMusicWithDelay(5.1f));
		}

		// Play end game animation:
		yield return StartCoroutine(boardView.EndGame(_combatData.IsWinner));

		// Determine next screen with navigation map (w/ flags):
		TScreen nextScreen = ((Managers.Tutorial.IsActive
		|| Managers.Mission.TutorialMissionsActive
		|| Managers.Mission.IsTutorialMission(_combatData.MissionID)) ?
			TScreen.Home : TScreen.Map);

		if (_combatData.BattleType == 10)
		{
			nextScreen = TScreen.GuildWar;
		}
		// Speed Attack battles return to that screen
		else if (_combatData.BattleType == 11)
		{
			nextScreen = TScreen.GuildSiege;
		}
		else if (Managers.Events.IsEventMission(_combatData.MissionID))
		{
			nextScreen = TScreen.Home;
		}
		else if (_combatData.IsArenaBattle)
		{
			if ((Managers.Screen.PreviousScreen == TScreen.Home) && (_combatData.BattleType == 8))
			{
				nextScreen = TScreen.Home;
			}
			else
			{
				nextScreen = TScreen.PvP;
			}
		}

		// Set navigation parameters:
		Dictionary<string, string> screenParams = null;
		string SUGGESTION = PostBattleSuggestion(_combatData.IsWinner, rewards, _combatData.IsPVP, Managers.Events.IsEventMission(_combatData.MissionID), surrendered);
		if (SUGGESTION != null)
		{
			if(screenParams == null)
				screenParams = new Dictionary<string, string>();
			
			screenParams.Add("POPUP_PROMPT", SUGGESTION);
			// COMBAT_WON is only set when a suggestion exists.
			if (_combatData.IsWinner)
			{
				screenParams.Add("COMBAT_WON", "won");
			}
		}

		// If on challenge battle
		if (_combatData.BattleType == 9)
		{
			if(screenParams == null)
				screenParams = new Dictionary<string, string>();
			
			screenParams.Add("SHOW_CHALLENGES", _combatData.MissionID.ToString());
		}
		
		// For guild battles just open guild popup
		if (_combatData.BattleType == 8)
		{
			if(screenParams == null)
				screenParams = new Dictionary<string, string>();
			
			// This key carries a null value, so its presence is the signal.
			screenParams.Add("SHOW_GUILD_POPUP", null);
		}
		
		// Add ad crate popup for ad crate reward items
		if (rewards.Items != null)
		{
			foreach(ServiceUserItemData itemData in rewards.Items)
			{
				if (Managers.Items.GetItem(itemData.ItemID).IsAdCrate)
				{
					if(screenParams == null)
						screenParams = new Dictionary<string, string>();
			
					// Indexing by key instead of calling Add means the last ad-crate item wins
					// when there are several. GetItem must return an item for every reward ID.
					screenParams["SHOW_AD_CRATE"] = itemData.ItemID.ToString();
				}
			}
		}

		// Victory or defeat popup:
		if (_combatData.IsWinner)
		{
			Managers.Tutorial.EventTriggered("combatComplete", _combatData.MissionID.ToString());
			VictoryPopup.Init(rewards).Show();

			int winCount = Managers.Player.SessionEventExists("COMBAT_WON") ? (int)Managers.Player.SessionEventGet("COMBAT_WON") : 0;
			Managers.Player.SessionEventAdd("COMBAT_WON", winCount + 1);

			// Open Rewards popup:
			if (!rewards.IsEmpty())
			{
				RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(rewards,
					null, true, "UI/lanvimex_crate_open", "Battle Rewards".LocalizeUI());
				popup.isPostBattleFlow = true;
				// Navigation happens when the reward popup hides. Otherwise it happens when the
				// victory popup hides, because the victory popup does not queue.
				popup.setOnHide(x => OnOutcomeConfirmed(nextScreen, screenParams));
				popup.ShowOrQueue();
			}

			// Victory Popup does not queue so you cannot set other popups to show once the victory popup hides
			else
			{
				VictoryPopup.setOnHide((Popup x) =>
          {
            Managers.Audio.PlayDefaultMusic();
						Managers.Popup.Load<RewardPopup>().Init(rewards, null, true).ShowOrQueue();
						OnOutcomeConfirmed(nextScreen, screenParams);
					});
			}

		}
		else
		{
			DefeatPopup.Init(rewards, !rewards.IsEmpty());
			if (!rewards.IsEmpty())
			{
				RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(rewards,
					null, true, "UI/lanvimex_crate_open", "Battle Rewards".LocalizeUI());
				popup.isPostBattleFlow = true;
				popup.setOnHide(x => OnOutcomeConfirmed(nextScreen, screenParams));
				// Show the defeat popup before the reward popup
				DefeatPopup.Show();
				popup.ShowOrQueue();					
			}
			// Defeat Popup does not queue so you cannot set other popups to show once the defeat popup hides
			else
			{
				DefeatPopup.setOnHide((Popup x) => 
					OnOutcomeConfirmed(nextScreen, screenParams));
				DefeatPopup.Show();
			}
		}

		// Moves Outcome on to Exit, which ends the phase loop. Navigation waits for the popup
		// callbacks.
		NextPhase();
	}

	//resume battle after we got the resume data, add the cards in hands and the cards on board in correct positions
	private IEnumerator ResumeBattleAddCards()
	{
		// Cards restored on the board are all activated at the end, regardless of their wait.
		List<int> activateCards = new List<int>();
		//add attackers cards
		foreach (int CardUID in this._combatData.AttackerFieldUIDs)
		{
			// Create new entity object

			ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(CardUID);
			
			if(!Entities.ContainsKey(card.CardUID))
			{
				Entities.Add(card.CardUID, card);
			}
			else
			{
				card = Entities[card.CardUID];
			}


			if (this.PlayerIsAttacker)
			{
				this.PlayerBoard.Add(card);
			}
			else
			{
				this.OpponentBoard.Add(card);
			}

			activateCards.Add(card.CardUID);

			// Add to battlefield:
			int fieldOrder = int.Parse(this._combatData.AttackerFieldOrder[CardUID.ToString()]);
			yield return StartCoroutine(this.boardView.ShowCardPlay(card, !this.PlayerIsAttacker, fieldOrder));

		}
		//add defenders cards
		foreach (int CardUID in this._combatData.DefenderFieldUIDs)
		{
			// Create new entity object

			ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(CardUID);
			
			if(!Entities.ContainsKey(card.CardUID))
			{
				Entities.Add(card.CardUID, card);
			}
			else
			{
				card = Entities[card.CardUID];
			}

			if (this.PlayerIsAttacker)
			{
				this.OpponentBoard.Add(card);
			}
			else
			{
				this.PlayerBoard.Add(card);
			}

			activateCards.Add(card.CardUID);

			// Add to battlefield:
			int fieldOrder = int.Parse(this._combatData.DefenderFieldOrder[CardUID.ToString()]);
			yield return StartCoroutine(this.boardView.ShowCardPlay(card, this.PlayerIsAttacker, fieldOrder));

		}
		//apply cards statuses
		foreach (List<ServiceCombatStatusData> cardStatus in this._combatData.AttackerCardStatuses)
		{
			boardView.UpdateCardStatus(cardStatus);
		}
		foreach (List<ServiceCombatStatusData> cardStatus in this._combatData.DefenderCardStatuses)
		{
			boardView.UpdateCardStatus(cardStatus);
		}

		if (activateCards.Count > 0)
		{
			boardView.activateCards(activateCards);
		}

		yield return StartCoroutine(ResumeBattleDrawCards());


	}

	private IEnumerator ResumeBattleDrawCards()
	{
		List<ServiceCombatCardMapData> cards = new List<ServiceCombatCardMapData>();
		foreach (int CardUID in this.PlayerIsAttacker ? this._combatData.AttackerHand : this._combatData.DefenderHand)
		{
			// Create new entity object
			
			ServiceCombatCardMapData card = Managers.Combat.GetCombatCardData(CardUID);
			// Add to local data map:
			Entities.Add(card.CardUID, card);
			// Add to hand:
			PlayerHand.Add(card);
			// Add to list to be dealt:
			cards.Add(card);

		}
		yield return StartCoroutine(boardView.DealCards(cards));
	}

	public void ShowLeaderInfoPopup (tk2dUIItem item)
	{
		// The popup is for the player leader only when the item is named PlayerPortrait. Any other
		// item opens the opponent's leader.
		ServiceCombatCardMapData entity = item.name == "PlayerPortrait"? this.PlayerEntity : this.OpponentEntity;
		LeaderIsland leader = item.name == "PlayerPortrait" ? this.boardView.PlayerIslandGuide : this.boardView.OpponentIslandGuide;
		GameObject leaderPortrait = item.name == "PlayerPortrait" ? this.boardView.PlayerPortrait : this.boardView.OpponentPortrait;

		LeaderInfoPopup.DontDestroyOnHide = true;
		LeaderInfoPopup.ShowLevel = false;
		// The defense card is shown only for battles without a mission.
		LeaderInfoPopup.ShowDefenseCard = _combatData.MissionID == 0;
		LeaderInfoPopup.ShowSourceIslandOnClose = false;
		LeaderInfoPopup.setOnShow((Popup a) =>
		{
			// The portrait is hidden while the popup is open and shown again when it closes.
			leaderPortrait.SetActive(false);
		});
		LeaderInfoPopup.setOnHide((Popup a) =>
		{
			leaderPortrait.SetActive(true);
		});
		LeaderInfoPopup.Init(new ServiceCardData(Managers.Card.GetCardByID(entity.CardID), entity.Level), leader).Show();
	}

	public void ShowSquadPopup()
	{
		if (_heroSquadBattlePopup == null)
		{
			_heroSquadBattlePopup = Managers.Popup.Load<HeroSquadBattlePopup>(HeroSquadBattlePopupPrefab);
			_heroSquadBattlePopup.Init(_combatData.EnemyID, _combatData.EnemyName, _combatData.IsPVP);
			_heroSquadBattlePopup.setOnHide((Popup x) =>
			{
				// Closing the popup relocks the hand and unpauses. DoPhasePlay then reopens the
				// hand if the player still has to act.
				boardView.HandEnabled = false;
				_paused = false;
			});
			_heroSquadBattlePopup.DontDestroyOnHide = true;
		}
		
		_heroSquadBattlePopup.Show();
	}
	
	public void ShowOptionsPopup()
	{
		OptionsPopup popup = Managers.Popup.Load<OptionsPopup>(OptionsPopupPrefab);
		popup.Init(true);
		popup.setOnHide((Popup x) =>
		{
			boardView.HandEnabled = false;
			_paused = false;
		});
		popup.Show();
	}

	public void ShowSurrenderPopup()
	{
		// The back button goes through here, so surrender is blocked in the same phases as the
		// button.
		if (boardView.SurrenderDisabled) return;

		string header = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Are You Sure?", string.Empty);
		string body = LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Surrender Message", string.Empty);
		string action = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Surrender", string.Empty);
		CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>(CallToActionPopupPrefab);
		popup.Init(header, body, action, null, null, true, true);
		popup.setOnAction((CallToActionPopup x) => 
		{
			touchEnabled = false;
			_paused = true;
			x.Hide();
			Managers.Combat.ForfeitBattle((PlayCardResponse response) => 
			{
				// surrendered is set before the response unpauses the loop, so the next phase step
				// becomes Outcome.
				surrendered = true;
				OnPlayCardResponse(response);
			});
		});
		popup.Show();
	}

  public void toggleAutoPilot(tk2dUIToggleButton btn)
	{
		// During tutorial missions, players below the unlock level cannot turn autopilot on.
		// Turning it off is always allowed.
		if (Managers.Mission.TutorialMissionsActive && btn.IsOn && Managers.Player.Level < Managers.Player.ConfigData.BattleSpeedUnlockLevel)
		{
			Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Keep player Adventure", string.Empty));
			btn.IsOn = false;
			return;
		}

		Managers.Player.AutoPilotSetting = !Managers.Player.AutoPilotSetting;

		btn.IsOn = Managers.Player.AutoPilotSetting;
		
		_paused = false;

		// The skip button is disabled while the hand is open, so it can't be used while the player
		// must choose a card.
		boardView.DisableSkipButton(boardView.HandEnabled);
	}

	public void toggleBattleSpeed()
	{
		if (Managers.Mission.TutorialMissionsActive && Managers.Player.Level < Managers.Player.ConfigData.BattleSpeedUnlockLevel)
		{
			Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Keep player Adventure", string.Empty));
			return;
		}
		
		// Speed cycles 1, 2, 4, 1. Doubling past 4 wraps to 1, so a stored 3 also gives 1.
		int updatedSpeed = Managers.Player.CombatSpeedSetting * 2;
		
		if(updatedSpeed > 4)//4x is max speed setting
			updatedSpeed = 1;
		
		boardView.updateBattleSpeedButton(updatedSpeed);
		// The button stays disabled until PLAYER_SETTING_UPDATED confirms the setting has been
		// saved.
		boardView.DisableSpeedButton(true);
		
		Managers.Player.CombatSpeedSetting = updatedSpeed;
	}

	private void OnBattleSpeedUpdated()
	{
		//setting reset only after server update is done successfully so we can enable the buttone again
		boardView.DisableSpeedButton(false);
	}

	public void skipTurn()
	{
		if (!boardView.SkipButton.enabled)
		{
			return;
		}
		
		if (Managers.Mission.TutorialMissionsActive && Managers.Player.Level < Managers.Player.ConfigData.BattleSpeedUnlockLevel)
		{
			Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/Keep player Adventure", string.Empty));
			return;
		}
		
		//clear this bool at the beginning of every player turn
		boardView.skipActions = true;
		
		// Both flags are set: the view stops playing actions, and the setting is sent to the game
		// state.
		Managers.Player.SkipCombatActions = true;
		boardView.DisableSkipButton(true);

		//in auto play disable these buttons so that the skipped battle can finish faster
		if(Managers.Player.AutoPilotSetting)
		{
			boardView.DisableAutoPlayButton(true);
			boardView.DisableSpeedButton(true);
			boardView.DisableSurrenderButton(true);
		}
	}

	public void touchBattlegroundEffect(tk2dUIItem effect)
	{
		string description = string.Empty;
		int index = effect.transform.parent.GetSiblingIndex();

		// The effect is matched by its sibling index. An index past the list shows an empty
		// message.
		if(_combatData.BattlegroundEffects.Count > index)
		{
			description = _combatData.BattlegroundEffects[index].Description;
		}

		Managers.Popup.Message(description);
	}
	
	
	private string PostBattleSuggestion(bool isWin, ServiceRewardData rewards, bool isPVP, bool isLTE, bool isSurrender)
	{
		int playerLevel = Managers.Player.Level;

		//check if player has achievemnts of buying from shop, upgrding cards, using guild, using arena, cards or items if shows them those suggetions, also check if the player is not from posting on kong wall.
		bool useShop = !Managers.Achievement.IsAchievementActive(2) && 
		               !Managers.Achievement.IsAchievementActive(3) && 
		               !Managers.Achievement.IsAchievementActive(4)&&
		               !Managers.Achievement.IsAchievementActive(1001);

		bool useArena1 = !Managers.Achievement.IsAchievementActive(2) && 
		                !Managers.Achievement.IsAchievementActive(1001)&&
		                !Managers.Achievement.IsAchievementActive(9);

		bool useUpgrade = !Managers.Achievement.IsAchievementActive(2) && 
		                  !Managers.Achievement.IsAchievementActive(3) && 
		                  !Managers.Achievement.IsAchievementActive(4) && 
		                  !Managers.Achievement.IsAchievementActive(116) &&
		                  !Managers.Achievement.IsAchievementActive(1001);

		bool useResearch = 	!Managers.Achievement.IsAchievementActive(2) && 
		                    !Managers.Achievement.IsAchievementActive(3) && 
		                    !Managers.Achievement.IsAchievementActive(4) &&
		                    !Managers.Achievement.IsAchievementActive(1001);

		bool useEditDeck = !Managers.Achievement.IsAchievementActive(2) && 
		                   !Managers.Achievement.IsAchievementActive(3) && 
		                   !Managers.Achievement.IsAchievementActive(4)&&
		                   !Managers.Achievement.IsAchievementActive(1001)&& 
		                   !Managers.Achievement.IsAchievementActive(116);


		//low level players show suggestions
		if(playerLevel < 20)
		{ // low level players
			if (isWin && !isPVP) {

				//pve win
				if (Managers.Player.Energy == 0 && Managers.Player.Stamina > 0 && !Managers.Player.SessionEventExists ("ARENA_PROMPT") && !useArena1) {

					return "ARENA_PROMPT";
				} else if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost () && !Managers.Player.SessionEventExists ("SHOP_PROMPT") && !useShop) {

					return "SHOP_PROMPT";
				} else if (rewards.Cards.Count > 0 && !Managers.Player.SessionEventExists ("UPGRADE_PROMPT") && !useUpgrade) {

					return "UPGRADE_PROMPT";
				} else if (Managers.Combo.ResearchSlotsAvailable () > 0 && Managers.Combo.IsResearchAvailable () && !Managers.Player.SessionEventExists ("RESEARCH_PROMPT") && !useResearch) {

					return "RESEARCH_PROMPT";
				}

			} else if (!isWin && !isPVP && !isSurrender) {

				//pve lose
				if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost () && !Managers.Player.SessionEventExists ("SHOP_PROMPT") && !useShop) {

					return "SHOP_PROMPT";
				} else if (Managers.Combo.ResearchSlotsAvailable () > 0 && Managers.Combo.IsResearchAvailable () && !Managers.Player.SessionEventExists ("RESEARCH_PROMPT") && !useResearch) {

					return "RESEARCH_PROMPT";
				} else if (Managers.Player.Energy == 0 && Managers.Player.Stamina > 0 && !Managers.Player.SessionEventExists ("ARENA_PROMPT") && !useArena1) {

					return "ARENA_PROMPT";
				} else if (!Managers.Player.SessionEventExists ("EDIT_DECK_PROMPT") && !useEditDeck) {

					return "EDIT_DECK_PROMPT";
				}

			} else if (!isWin && isPVP && !isSurrender) {
				//pvp lose
				if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost () && !Managers.Player.SessionEventExists ("SHOP_PROMPT") && !useShop) {

					return "SHOP_PROMPT";
				} else if (Managers.Combo.ResearchSlotsAvailable () > 0 && Managers.Combo.IsResearchAvailable () && !Managers.Player.SessionEventExists ("RESEARCH_PROMPT") && !useResearch) {

					return "RESEARCH_PROMPT";
				} else if (!Managers.Player.SessionEventExists ("EDIT_DECK_PROMPT") && !useEditDeck) {

					return "EDIT_DECK_PROMPT";
				}
			}
		}
		else{//level 20 and above

			//pve win
			if (isWin && !isPVP) {

				if (Managers.Player.Energy == 0 && Managers.Player.Stamina > 0 && !Managers.Player.SessionEventExists ("ARENA_PROMPT") && !useArena1) {

					return "ARENA_PROMPT";
				} else if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost () && !Managers.Player.SessionEventExists ("SHOP_PROMPT") && !useShop) {

					return "SHOP_PROMPT";
				} else if (rewards.Cards.Count > 0 && !Managers.Player.SessionEventExists ("UPGRADE_PROMPT") && !useUpgrade) {

					return "UPGRADE_PROMPT";
				} else if (Managers.Combo.ResearchSlotsAvailable () > 0 && Managers.Combo.IsResearchAvailable () && !Managers.Player.SessionEventExists ("RESEARCH_PROMPT") && !useResearch) {

					return "RESEARCH_PROMPT";
				}

			} else if (!isWin && !isPVP && !isSurrender) {

				//pve lose
				if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost () && !Managers.Player.SessionEventExists ("SHOP_PROMPT") && !useShop) {

					return "SHOP_PROMPT";
				} else if (Managers.Combo.ResearchSlotsAvailable () > 0 && Managers.Combo.IsResearchAvailable () && !Managers.Player.SessionEventExists ("RESEARCH_PROMPT") && !useResearch) {

					return "RESEARCH_PROMPT";
				} else if (Managers.Player.Energy == 0 && Managers.Player.Stamina > 0 && !Managers.Player.SessionEventExists ("ARENA_PROMPT") && !useArena1) {

					return "ARENA_PROMPT";
				} else {
					return "EDIT_DECK_PROMPT";
				}

			} else if (isWin && isPVP && Managers.Player.Stamina > 0) {

				return "PVP_FIGHT_PROMPT";
			} else if (!isWin && isPVP && !isSurrender) {
				//pvp lose
				if (Managers.Player.SoftCurrency >= Managers.Store.MinimumItemCost () && !Managers.Player.SessionEventExists ("SHOP_PROMPT") && !useShop) {

					return "SHOP_PROMPT";
				} else if (Managers.Combo.ResearchSlotsAvailable () > 0 && Managers.Combo.IsResearchAvailable () && !Managers.Player.SessionEventExists ("RESEARCH_PROMPT") && !useResearch) {

					return "RESEARCH_PROMPT";
				} else if (!Managers.Player.SessionEventExists ("EDIT_DECK_PROMPT") && !useEditDeck) {

					return "EDIT_DECK_PROMPT";
				} else if (Managers.Player.Stamina > 0) {//pvp fight prompt is shown always for higher level players

					return "PVP_FIGHT_PROMPT";
				}
			}
		}
		return null;
	}
}
