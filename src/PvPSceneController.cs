/*
 * Runs the PvP screen: it shows the current arena opponent and its rewards, the player's
 * commander, an event countdown and a win-streak panel, and it starts fight or practice battles.
 * Awake loads the popups that are reused and subscribes to Messenger events, and OnDestroy removes
 * them. Start lays the screen out for platinum or normal rank. The SCREEN_LOADED message then runs
 * StartRoutine, which slides the opponent panel in, checks the win streak, picks at most one of
 * its prompt popups and broadcasts SCENE_READY. A fight or practice plays ShowVS while the server
 * request is pending: success sets _isNavigatingToCombat so ShowVS moves on to combat, and failure
 * runs HideVS to undo the animation.
 */
using System;
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using DorvaDex;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Public fields are scene references set on the component. The private fields further down hold
/// popup instances that are reused across opens, plus the state shared by the coroutines.
/// </summary>
public class PvPSceneController : MonoBehaviour
{
	public Transform Background;
	public Animator IslandAnimator;
	public Transform OpponentPanel;
	public Transform TopLeftUI;
	public Transform TopCenterUI;
	public Transform TopRightUI;
	public Transform BottomLeftUI;
	public Transform VSPanel;

	public TextMeshPro OpponentNameText;
	public TextMeshPro CoinRewardText;
	public TextMeshPro BattlePointsRewardText;
	public GameObject BattlePointsReward;
	public GameObject ItemReward;
	public AssetPrefab ItemRewardAsset;
	public tk2dSprite TokenRewardSprite;

	public LeaderIsland OppIsland;

	public PvPXPProgressBar PvPProgressBar;

	public GameObject EventButton;
	public TextMeshPro EventTimeRemainingText;
	public EventPointsDisplay EventPoints;
	public EventRankDisplay EventRank;
	public SpriteRenderer EventBanner;

	public GameObject WatchAdButton;
	public GameObject LootBoosterButton;

	public tk2dSprite PlayerFightPose;
	public GameObject PlayerSpeechBubble;
	public TextMeshPro PlayerSpeechText;
	public tk2dSprite OpponentFightPose;
	public GameObject OpponentSpeechBubble;
	public TextMeshPro OpponentSpeechText;

	public GameObject RewardPanel;
	public GameObject PracticeButton;

	public Transform PlatinumSky;
	public Transform PlatinumClouds;
	public Transform NormalClouds;

	public tk2dSprite[] IslandTints;

	public Fader Clouds;
	public Fader VSBackground;

	public GuildChatButton guildChatButton;

	// Win Streak
	public Transform WinStreakPanel;
	public tk2dUIProgressBar WinStreakProgress;
	public TextMeshPro WinStreakWinsText;
	public TextMeshPro WinStreakTimerText;
	public Transform WinStreakBonusPanel;
	public TextMeshPro WinStreakBonusText;
	public Transform RewardTitlePanel;
	public Transform WinStreakPlatinumPanel;
	public Animator WinStreakAnimator;
	public GameObject[] WinStreakBonusRewardIcons;
	public GameObject[] PlatinumBonusRewardIcons;
	public GameObject[] WinStreakFlames;

	public GameObject PlayerProfilePopupPrefab;
	public GameObject LeaderboardPopupPrefab;
	public GameObject LeaderInfoPopupPrefab;
	public GameObject WatchAdsPopupPrefab;
	public GameObject LootBoosterPopupPrefab;

	PvPLeaderboardPopup _leaderboardPopup;
	LeaderInfoPopup _infoPopup;
	WatchAdsPopup _watchAdsPopup;
	LootBoosterPopup _lootBoosterPopup;

	/// <summary>
	/// There is no separate flag: VS mode is true exactly while VSBackground's object is active.
	/// ShowVS sets it and HideVS clears it, and OnOpponentUpdate ignores updates while it is true
	/// so the VS panel text stays fixed during the animation.
	/// </summary>
	private bool _isVSMode
	{
		get { return VSBackground.gameObject.activeSelf; }
		set { VSBackground.gameObject.SetActive(value); }
	}

	/// <summary>
	/// Forwards to the screen manager's global touch flag, so a change here affects all input. Each
	/// place that turns it off needs a later place that turns it back on: StartRoutine's end,
	/// AnimateOpponentUpdate, HideVS or EndTutorial.
	/// </summary>
	private bool touchEnabled
	{
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}

	/// <summary>
	/// Both IDs are only passed to IsTutorialComplete: the first gates the newLeaderUnlocked
	/// trigger, the second gates platinumLevelReached.
	/// </summary>
	const int PVP_TUTORIAL_2_ID = 101;
	const int PVP_TUTORIAL_3_ID = 102;

	/// <summary>
	/// Cached from Managers.Arena.PVPOpponent. OnRefresh reads its RefreshCost, so it has to be
	/// assigned (Start does this) before the refresh button can be used.
	/// </summary>
	ServiceOpponentData Opponent;
	float _eventTimeLeft;
	ServiceEventData _event;
	/// <summary>
	/// Set by a successful battle-start callback. ShowVS waits until it is true, and
	/// TransitionOutAnimation skips its exit tweens when it is set.
	/// </summary>
	bool _isNavigatingToCombat;
	bool _isPlatinumRank;
	/// <summary>
	/// Kept so HideVS can stop a ShowVS that is still waiting for the server.
	/// </summary>
	Coroutine _showVSRoutine;
	/// <summary>
	/// Kept so a new highlight or unhighlight can stop the one before it.
	/// </summary>
	Coroutine _highlightRoutine;

	/// <summary>
	/// Assigned only by the openLeaderSelect tutorial action. selectNewlyUnlockedLeader uses it, so
	/// that action has to come first.
	/// </summary>
	LeaderSelectPopup leaderSelectPopupForTutorial;

	/// <summary>
	/// Asks for an opponent straight away; the answer arrives later through the
	/// HUNTING_RIVALS_UPDATED message. The four popups are loaded once with DontDestroyOnHide, so
	/// the Show methods further down reuse the same instances.
	/// </summary>
	void Awake()
	{
		Managers.Arena.GetArenaOpponent();

		_leaderboardPopup = Managers.Popup.Load<PvPLeaderboardPopup>(LeaderboardPopupPrefab).Init();
		_leaderboardPopup.DontDestroyOnHide = true;

		_infoPopup = Managers.Popup.Load<LeaderInfoPopup>(LeaderInfoPopupPrefab);
		_infoPopup.DontDestroyOnHide = true;

		_watchAdsPopup = Managers.Popup.Load<WatchAdsPopup>(WatchAdsPopupPrefab).Init("PVP Screen");
		_watchAdsPopup.DontDestroyOnHide = true;

		_lootBoosterPopup = Managers.Popup.Load<LootBoosterPopup>(LootBoosterPopupPrefab).Init("PVP Screen");
		_lootBoosterPopup.DontDestroyOnHide = true;

		_event = Managers.Events.CurrentPVPEvent;
		// Seconds until the event ends, for example EndTime 1000 and game time 400 give 600; it is
		// 0 when there is no event. showEventTimeRemaining recomputes it each tick.
		_eventTimeLeft = _event == null ? 0 : _event.EndTime - AbstractManagers.GameTime.seconds;

		if (_event != null)
		{
			EventPoints.initialize(_event);
			EventRank.initialize(_event);
		}

		_isNavigatingToCombat = false;

		// Each listener added here is removed in OnDestroy by the same name and handler, and a new
		// one needs a matching removal there. RefreshOpponent also removes and re-adds
		// HUNTING_RIVALS_UPDATED for a while.
		Messenger.AddListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
		Messenger.AddListener("DISPLAY_SHOP", ShowShopPopup);
		Messenger.AddListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.AddListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.AddListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.AddListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.AddListener("PLAYER_DATA_UPDATED", updatePlayer);
		Messenger.AddListener("DECK_UPDATED", updatePlayer);

		Messenger.AddListener("TUTORIAL_ACTIVATED", StartTutorial);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.AddListener("TUTORIAL_ACTION", OnTutorialAction);
	}

	void Start()
	{
		ServicePVPPlayerData pvpData = Managers.Arena.PlayerPvPData;
		_isPlatinumRank = Managers.Arena.PlayerPvPLevelData.IsPlatinum;

		PvPProgressBar.Init(pvpData.Level, pvpData.Points);

		guildChatButton.SetOnAction(ShowGuildChatPopup);

		Opponent = Managers.Arena.PVPOpponent;
		// Called directly because an opponent may already be cached before Awake's request is
		// answered.
		OnOpponentUpdate();

		EventButton.SetActive(_event != null && _event.Action == (int)ServiceEventData.EventAction.Battle_PvP);
		showEventTimeRemaining();

		// Drops the panel 6 units out of view. StartRoutine later moves it +6.5 and then -0.5,
		// which brings it back to where it started.
		OpponentPanel.localPosition += new Vector3(0f, -6.0f, 0f);
		// Starts zoomed out at 0.8; TransitionInAnimation tweens it to full scale.
		Background.localScale = Vector3.one * 0.8f;
		_isVSMode = false;

		// This runs after the OnOpponentUpdate call above, so on platinum rank the points reward
		// starts hidden whatever the opponent offers. A later opponent update sets it again from
		// PointsReward.
		BattlePointsReward.SetActive(!_isPlatinumRank);

		NormalClouds.gameObject.SetActive(!_isPlatinumRank);
		PlatinumClouds.gameObject.SetActive(_isPlatinumRank);
		PlatinumSky.gameObject.SetActive(_isPlatinumRank);

		Array.ForEach(PlatinumBonusRewardIcons, x => x.gameObject.SetActive(_isPlatinumRank));

		if (_isPlatinumRank)
		{
			Array.ForEach(IslandTints, x => x.color = new Color(1f, 0.5f, 0.5f, 0.4f));

			// Passing false keeps the panel's local transform values under its new parent, so the
			// next line re-centres it.
			WinStreakPanel.SetParent(WinStreakPlatinumPanel, false);
			WinStreakPanel.localPosition = Vector3.zero;
		}

		updatePlayer();
		WinStreakInit();

		StopCoroutine(TimerLoop());
		// TimerLoop updates the countdown once per second for as long as this object lives; Unity
		// ends it when the object is destroyed.
		StartCoroutine(TimerLoop());
	}

	/// <summary>
	/// The practice button takes the reward panel's place only when stamina is used up and the
	/// config enables practice mode. updatePlayer calls this, so player data and deck messages
	/// refresh it.
	/// </summary>
	private void RefreshButtons()
	{
		if (Managers.Player.Stamina <= 0 && Managers.Player.ConfigData.PracticeModeEnabled)
		{
			RewardPanel.gameObject.SetActive(false);
			PracticeButton.gameObject.SetActive(true);
		}
		else
		{
			RewardPanel.gameObject.SetActive(true);
			PracticeButton.gameObject.SetActive(false);
		}
	}

	IEnumerator TimerLoop()
	{
		while (true)
		{
			showEventTimeRemaining();
			yield return new WaitForSeconds(1f);
		}
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
		Messenger.RemoveListener("DISPLAY_SHOP", ShowShopPopup);
		Messenger.RemoveListener("SCREEN_TRANSITION_IN", ScreenTransitionIn);
		Messenger.RemoveListener("SCREEN_TRANSITION_OUT", ScreenTransitionOut);
		Messenger.RemoveListener("SCREEN_LOADED", OnScreenLoaded);
		Messenger.RemoveListener("BACK_BUTTON_PRESSED", GoBack);
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", updatePlayer);
		Messenger.RemoveListener("DECK_UPDATED", updatePlayer);
		Messenger.RemoveListener("TUTORIAL_ACTIVATED", StartTutorial);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
		Messenger<TutorialAction>.RemoveListener("TUTORIAL_ACTION", OnTutorialAction);
	}

	void StartTutorial()
	{

	}

	/// <summary>
	/// Turns touch back on, which StartRoutine leaves off while a tutorial is active. It also
	/// reruns the win-streak check that WinStreakTimer skips during tutorials.
	/// </summary>
	void EndTutorial()
	{
		touchEnabled = true;
		StartCoroutine(WinStreakCheck());
	}

	/// <summary>
	/// Dispatches by action name, and any name not listed is ignored. The popups opened here report
	/// back to the tutorial through their after-show callbacks.
	/// </summary>
	void OnTutorialAction(TutorialAction action)
	{
		switch (action.Name)
		{
			case "openPlayerProfile":
				StartCoroutine(ShowPlayerProfilePopupForTutorial());
				break;
			case "openLeaderSelect":
				leaderSelectPopupForTutorial = Managers.Popup.Load<LeaderSelectPopup>().Init();
				leaderSelectPopupForTutorial.setOnAfterShow((a) =>
				{
					Managers.Tutorial.EventTriggered("leaderSelectOpened");
				});
				leaderSelectPopupForTutorial.Show();
				break;
			case "selectNewlyUnlockedLeader":
				// Requires openLeaderSelect to have run first; until then the field is null.
				leaderSelectPopupForTutorial.SelectLeader(1);
				break;
			case "highlightBattleRewards":
				// StartCoroutine runs the routine up to its first yield before returning. The stop
				// check inside therefore still sees the previous routine, and only then is the
				// field overwritten with the new one.
				_highlightRoutine = StartCoroutine(HighlightBattleRewards());
				break;
			case "unhighlightBattleRewards":
				_highlightRoutine = StartCoroutine(UnhighlightBattleRewards());
				break;
		}
	}

	/// <summary>
	/// Loads the profile popup now but shows it after 0.5 seconds. Its after-show callback raises
	/// playerProfileOpened.
	/// </summary>
	IEnumerator ShowPlayerProfilePopupForTutorial()
	{
		PlayerProfilePopup popup = Managers.Popup.Load<PlayerProfilePopup>(PlayerProfilePopupPrefab).Init();
		popup.setOnAfterShow((a) =>
		{
			Managers.Tutorial.EventTriggered("playerProfileOpened");
		});

		yield return new WaitForSeconds(0.5f);

		popup.Show();
	}

	IEnumerator HighlightBattleRewards()
	{
		// Only an earlier highlight or unhighlight is stopped here; TimerLoop, any win-streak
		// timer and a running ShowVS keep going.
		if (_highlightRoutine != null) StopCoroutine(_highlightRoutine);

		Managers.Audio.PlaySound("UI/lanvimex_swipe");

		// Killing the panel's tweens first stops an earlier tween from fighting this one. Only y
		// changes (to 0); x and z are kept while the panel grows to 1.2 over 0.25 seconds.
		Go.killAllTweensWithTarget(RewardPanel.transform);
		Vector3 targetPos = RewardPanel.transform.localPosition;
		targetPos.y = 0;
		Go.addTween(new GoTween(RewardPanel.transform, 0.25f, new GoTweenConfig().scale(1.2f).localPosition(targetPos).setEaseType(GoEaseType.QuadInOut)));

		yield return new WaitForSeconds(0.25f);
	}

	IEnumerator UnhighlightBattleRewards()
	{
		if (_highlightRoutine != null) StopCoroutine(_highlightRoutine);

		Managers.Audio.PlaySound("UI/lanvimex_swipe");

		Go.killAllTweensWithTarget(RewardPanel.transform);
		Vector3 targetPos = RewardPanel.transform.localPosition;
		// Goes back to y -1.9 at scale 1, which this code uses as the panel's position when it is
		// not highlighted.
		targetPos.y = -1.9f;
		Go.addTween(new GoTween(RewardPanel.transform, 0.25f, new GoTweenConfig().scale(1.0f).localPosition(targetPos).setEaseType(GoEaseType.QuadInOut)));

		yield return new WaitForSeconds(0.25f);
	}

	/// <summary>
	/// Turns off automatic achievement popups so that StartRoutine can show them itself, in order.
	/// HideVS is where they are turned back on.
	/// </summary>
	void OnScreenLoaded()
	{
		Managers.Achievement.AutoShowCompleted = false;

		StartCoroutine(StartRoutine());
	}

	/// <summary>
	/// Touch stays off through the whole sequence and is re-enabled at the end only when no
	/// tutorial is running.
	/// </summary>
	IEnumerator StartRoutine()
	{
		touchEnabled = false;

		// Read before ShowLeaderUnlock runs and compared to 0 afterwards to decide whether to
		// raise newLeaderUnlocked.
		int unlockedCommander = Managers.Deck.UnlockedCommanderID;

		yield return StartCoroutine(Managers.Deck.ShowLeaderUnlock());

		if (_event != null && _event.Action == (int)ServiceEventData.EventAction.Battle_PvP)
		{
			float loadImageStartTime = Time.time;
			// The banner download is started but not awaited. The wait pads the step to 0.2
			// seconds: if 0.05 seconds had passed it waits 0.15, and if more than 0.2 had passed
			// Mathf.Max clamps the wait to 0.
			StartCoroutine(ScreenUtil.WWWDownloadImage(EventBanner, _event.WebPicture));
			float loadImageDuration = Time.time - loadImageStartTime;

			yield return new WaitForSeconds(Mathf.Max(0.2f - loadImageDuration, 0));
		}
		else
		{
			yield return new WaitForSeconds(0.2f);
		}

		if (!Managers.Tutorial.IsTutorialComplete(PVP_TUTORIAL_2_ID) && unlockedCommander != 0)
		{
			Managers.Tutorial.EventTriggered("newLeaderUnlocked");
		}

		// Achievement and milestone popups are skipped while a tutorial runs, and each one is
		// awaited before the next.
		if (!Managers.Tutorial.IsActive)
		{
			yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());
			yield return StartCoroutine(Managers.Events.ShowCompleteMilestoneRewards(2));
		}

		// A bounce: the panel rises 6.5 with QuadIn over 0.25 seconds, then settles back 0.5 with
		// QuadOut. That undoes Start's -6 offset exactly.
		Go.addTween(new GoTween(OpponentPanel, 0.25f, new GoTweenConfig().localPosition(new Vector3(0, 6.5f, 0), true).setEaseType(GoEaseType.QuadIn)));
		yield return new WaitForSeconds(0.25f);

		Go.addTween(new GoTween(OpponentPanel, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, -0.5f, 0), true).setEaseType(GoEaseType.QuadOut)));
		yield return new WaitForSeconds(0.1f);

		// Awaited, so when a streak has ended the 2-second exit animation finishes before any
		// popup appears.
		yield return StartCoroutine(WinStreakCheck());

		if (!Managers.Tutorial.IsActive)
		{
			// A priority chain in which each later check runs only while popup is still null, so
			// at most one of these is shown. The order is the first-time platinum welcome, then
			// the ad crate, then the rate-us prompt, then a post-battle suggestion.
			Popup popup = null;

			if (Managers.Arena.PlayerPvPLevelData.IsPlatinum && !PlayerPrefs.HasKey("platinum_rank_popup"))
			{
				// The key is written before showing, so this welcome appears only once for each
				// PlayerPrefs store.
				PlayerPrefs.SetInt("platinum_rank_popup", 1);
				popup = Managers.Popup.Load<PlatinumWelcomePopup>().Init();
			}

			if (popup == null && Managers.Screen.ScreenParams.ContainsKey("SHOW_AD_CRATE"))
			{
				// int.Parse throws if the parameter is not an integer. An unknown item id gives
				// null, and the chain moves on to the next candidate.
				var itemId = int.Parse(Managers.Screen.ScreenParams["SHOW_AD_CRATE"]);
				var item = Managers.Items.GetItem(itemId);

				if (item != null)
				{
					popup = Managers.Popup.Load<AdCratePopup>().Init(item);
				}
			}

			if (popup == null && Managers.Screen.ScreenParams.ContainsKey("POPUP_PROMPT"))
			{
				// Rate-us takes precedence over the suggestion. A POPUP_PROMPT value not matched
				// below leaves popup null.
				popup = CheckRateUsPopup();

				if (popup == null)
				{
					switch (Managers.Screen.ScreenParams["POPUP_PROMPT"])
					{
						case "SHOP_PROMPT":
							// Each suggestion case also records the prompt name as a session
							// event.
							popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Shop", false);
							((PostBattleSuggestionPopup)popup).setOnAction((PostBattleSuggestionPopup x) =>
							{
								Managers.Popup.Load<ShopPopup>().Init(0, "shop", "home_screen", false).ShowOrQueue();
							});
							Managers.Player.SessionEventAdd("SHOP_PROMPT");
							break;
						case "RESEARCH_PROMPT":
							popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Research", false);
							((PostBattleSuggestionPopup)popup).setOnAction((PostBattleSuggestionPopup x) =>
							{
								Managers.Screen.NavigateTo(TScreen.Research);
							});
							Managers.Player.SessionEventAdd("RESEARCH_PROMPT");
							break;
						case "UPGRADE_PROMPT":
							popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Upgrade", false);
							((PostBattleSuggestionPopup)popup).setOnAction((PostBattleSuggestionPopup x) =>
							{
								Managers.Screen.NavigateTo(TScreen.EditDeck);
							});
							Managers.Player.SessionEventAdd("UPGRADE_PROMPT");
							break;
						case "EDIT_DECK_PROMPT":
							popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Edit Deck", false);
							((PostBattleSuggestionPopup)popup).setOnAction((PostBattleSuggestionPopup x) =>
							{
								Managers.Screen.NavigateTo(TScreen.EditDeck);
							});
							Managers.Player.SessionEventAdd("EDIT_DECK_PROMPT");
							break;
					}
				}
			}

			if (popup != null)
			{
				// When platinum rank is reached and the tutorial is not complete, the trigger
				// waits until this popup hides so the tutorial does not start under it. With no
				// popup it fires at once (below).
				if (!Managers.Tutorial.IsTutorialComplete(PVP_TUTORIAL_3_ID) && _isPlatinumRank)
				{
					popup.setOnHide((a) =>
					{
						Managers.Tutorial.EventTriggered("platinumLevelReached");
					});
				}

				popup.Show();
			}
			else
			{
				if (!Managers.Tutorial.IsTutorialComplete(PVP_TUTORIAL_3_ID) && _isPlatinumRank)
				{
					Managers.Tutorial.EventTriggered("platinumLevelReached");
				}
			}
		}

		if (!Managers.Tutorial.IsActive)
		{
			touchEnabled = true;
		}

		// Broadcast last, after touch has been settled and any popup has been shown.
		Messenger.Broadcast("SCENE_READY");
	}

	/// <summary>
	/// Returns a popup only when every gate passes; otherwise it returns null. PlayerPrefs.GetInt
	/// returns 0 for missing keys, so on a fresh install the counters start at 0. The count check
	/// uses "&gt;", so with ReviewMaxCount 3 a stored count of 3 still passes and 4 blocks.
	/// </summary>
	Popup CheckRateUsPopup()
	{
		if (Managers.Player.SessionEventExists("RATE_US_PROMPT"))
		{
			return null;
		}

		if (!Managers.Player.ConfigData.ReviewEnabled)
		{
			return null;
		}

		if (PlayerPrefs.GetInt("skip_review") == 1)
		{
			return null;
		}

		int reviewCount = PlayerPrefs.GetInt("num_review_shown");
		if (reviewCount > Managers.Player.ConfigData.ReviewMaxCount)
		{
			return null;
		}

		int wins = PlayerPrefs.GetInt("review_wins");
		bool isWinTriggered = wins >= Managers.Player.ConfigData.ReviewTriggerThreshold;

		// Both completion keys must equal 1 only when ReviewResearchRequired is set; otherwise the
		// research gate passes.
		bool tutorial1 = PlayerPrefs.GetInt("TutorialComplete_" + 200) == 1;
		bool tutorial2 = PlayerPrefs.GetInt("TutorialComplete_" + 201) == 1;
		bool isResearchTriggered = !Managers.Player.ConfigData.ReviewResearchRequired || (tutorial1 && tutorial2);
		bool isLevelTriggered = Managers.Player.Level >= Managers.Player.ConfigData.ReviewMinLevel;

		if (isWinTriggered && isResearchTriggered && isLevelTriggered)
		{
			// The session event blocks a second rate-us prompt this session. num_review_shown is
			// only read in this method, not changed.
			Managers.Player.SessionEventAdd("RATE_US_PROMPT");
			return Managers.Popup.Load<RateUs5StarPopup>().Init();
		}
		else
		{
			return null;
		}
	}

	void ScreenTransitionIn()
	{
		touchEnabled = false;

		StartCoroutine(TransitionInAnimation());
	}

	void ScreenTransitionOut()
	{
		touchEnabled = false;

		StartCoroutine(TransitionOutAnimation());
	}

	IEnumerator TransitionInAnimation()
	{
		IslandAnimator.Play("In");
		Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig().scale(Vector3.one).setEaseType(GoEaseType.QuadInOut)));
		yield return new WaitForSeconds(0.6f);
	}

	/// <summary>
	/// When heading to combat, ShowVS has already moved the panels, so this routine ends without
	/// animating. Otherwise the island exits, the background zooms out to 0.8 and the opponent
	/// panel drops 6.5, all covered by a 0.6-second wait.
	/// </summary>
	IEnumerator TransitionOutAnimation()
	{
		if (!_isNavigatingToCombat)
		{
			IslandAnimator.Play("Out");
			Go.addTween(new GoTween(Background, 0.6f, new GoTweenConfig().scale(Vector3.one * 0.8f).setEaseType(GoEaseType.QuadInOut)));
			Go.addTween(new GoTween(OpponentPanel, 0.25f, new GoTweenConfig().localPosition(new Vector3(0, -6.5f, 0), true).setEaseType(GoEaseType.QuadIn)));
			yield return new WaitForSeconds(0.6f);
		}
	}

	public void GoBack()
	{
		Managers.Screen.NavigateTo(TScreen.Home);
	}

	/// <summary>
	/// Opens the guild_chat window through the static API object rather than through
	/// Managers.Popup.
	/// </summary>
	public void ShowGuildChatPopup()
	{
		var kongAPI = KongregateAPI.GetAPI();
		kongAPI.Mobile.OpenKongregateWindow("guild_chat");
	}

	public void ShowPlayerProfilePopup()
	{
		Managers.Popup.Load<PlayerProfilePopup>(PlayerProfilePopupPrefab).Init().Show();
	}

	/// <summary>
	/// Platinum players open on tab 0 (rankings), others on tab 1 (milestones).
	/// </summary>
	public void ShowLeaderboard()
	{
		if (_isPlatinumRank)
		{
			ShowLeaderboardRankings();
		}
		else
		{
			ShowLeaderboardMilestones();
		}
	}

	public void ShowLeaderboardRankings()
	{
		ShowLeaderboardPopup(0);
	}

	public void ShowLeaderboardMilestones()
	{
		ShowLeaderboardPopup(1);
	}

	public void ShowLeaderboardPopup(int tabIndex)
	{
		_leaderboardPopup.Show();
		_leaderboardPopup.ShowTab(tabIndex);
	}

	public void ShowQuestsPopup()
	{
		Managers.Achievement.ShowQuestsPopup((int)AchievementSubtype.All);
	}

	/// <summary>
	/// ShowLevel is reset before every Init because the popup instance is shared. The card data is
	/// rebuilt from the opponent island's current model and level.
	/// </summary>
	public void ShowOppLeaderInfoPopup()
	{
		_infoPopup.ShowLevel = false;
		_infoPopup.Init(new ServiceCardData(OppIsland.model, OppIsland.level), OppIsland).Show();
	}

	public void ShowShopPopup()
	{
		ShopPopup shopPopup = Managers.Popup.Shop(0, "quest", "pvp_screen");
		shopPopup.Show();
	}

	/// <summary>
	/// A fight from this popup goes through its hide callback. The callback checks whether the
	/// countdown text equals the localized "Ended", which showEventTimeRemaining writes once no
	/// time is left.
	/// </summary>
	public void ShowEventPopup()
	{
		EventInfoPopup popup = Managers.Popup.Load<EventInfoPopup>().Init(Managers.Events.CurrentPVPEvent);

		popup.SetOnFight(() =>
		{
			popup.setOnHide((a) =>
			{
				if (EventTimeRemainingText.text == LocalizationUtil.LocalizeUI("Ended"))
				{
					Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Event has ended.", "Event has ended."));
				}
				else
				{
					OnFight();
				}
			});

			popup.Hide();
		});

		popup.Show();
	}

	public void ShowWatchAdsPopup()
	{
		_watchAdsPopup.Show();
	}

	public void ShowLootBoosterPopup()
	{
		_lootBoosterPopup.Show();
	}

	/// <summary>
	/// The VS animation and the server request run in parallel. Success sets the flag that ShowVS
	/// waits for; failure runs HideVS, which reverses the animation after 1 second.
	/// </summary>
	public void OnFight()
	{
		if (Managers.Player.Stamina == 0)
		{
			Managers.Popup.Load<RechargePopup>().Init(true).Show();
		}
		else
		{
			touchEnabled = false;
			_showVSRoutine = StartCoroutine(ShowVS());

			Managers.Arena.StartArenaBattle((StartArenaBattleResponse res) =>
			{
				if (res.Response.Result)
				{
					_isNavigatingToCombat = true;
				}
				else
				{
					StartCoroutine(HideVS());
				}
			});
		}
	}

	/// <summary>
	/// Same flow as OnFight but without a stamina check, and it calls the practice battle endpoint.
	/// </summary>
	public void OnPractice()
	{
		touchEnabled = false;
		_showVSRoutine = StartCoroutine(ShowVS());

		Managers.Arena.StartPracticeBattle((StartArenaBattleResponse res) =>
		{
			if (res.Response.Result)
			{
				_isNavigatingToCombat = true;
			}
			else
			{
				StartCoroutine(HideVS());
			}
		});
	}

	/// <summary>
	/// Checks coins first: for example, with a RefreshCost of 50 and 40 coins only a message
	/// appears. The confirmation popup is shown once per session; after it has been accepted the
	/// session event lets later refreshes go straight through.
	/// </summary>
	public void OnRefresh()
	{
		if (Managers.Player.SoftCurrency < Opponent.RefreshCost)
		{
			Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Not Enough Coins Refresh Message", string.Empty));
			return;
		}

		if (!Managers.Player.SessionEventExists("REFRESH_OPPONENT_CONFIRMATION"))
		{
			string title = LocalizationUtil.getLocalizedString("Messages/Refresh Opponent", string.Empty);
			string msg = LocalizationUtil.getLocalizedString("Messages/Refresh Opponent Message", string.Empty);
			msg = msg.Replace("{x}", Opponent.RefreshCost.ToString());
			string buttonTitle = LocalizationUtil.getLocalizedString("UI Text/Refresh", string.Empty);
			CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
			popup.Init(title, msg, buttonTitle, null, "SoftCurrencyIconLarge");
			popup.setOnAction((x) =>
			{
				Managers.Player.SessionEventAdd("REFRESH_OPPONENT_CONFIRMATION");
				RefreshOpponent();
			});
			popup.Show();
		}
		else
		{
			RefreshOpponent();
		}
	}

	/// <summary>
	/// The update listener is removed so the server's update message cannot redraw the opponent
	/// mid-animation. AnimateOpponentUpdate redraws at the off-screen midpoint and then re-adds the
	/// listener. On failure the listener comes back at once and touch is re-enabled.
	/// </summary>
	void RefreshOpponent()
	{
		Managers.Audio.PlaySound("PvP/lanvimex_refresh_opponent");
		touchEnabled = false;

		Messenger.RemoveListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
		Managers.Arena.RefreshArenaOpponent((RefreshArenaOpponentResponse res) =>
		{
			if (res.Response.Result)
			{
				StartCoroutine(AnimateOpponentUpdate());
			}
			else
			{
				touchEnabled = true;
				Messenger.AddListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
			}
		});
	}

	/// <summary>
	/// Relative moves of -1 (wind-up), +7 (exit), -7 (return) and +1 (settle) sum to 0, so the
	/// island ends where it began. The 0.5-second wait after a 0.25-second tween leaves it off
	/// screen for a moment while the content is swapped.
	/// </summary>
	IEnumerator AnimateOpponentUpdate()
	{
		touchEnabled = false;

		Go.addTween(new GoTween(OppIsland.transform, 0.1f, new GoTweenConfig().position(new Vector3(-1, 0, 0), true).setEaseType(GoEaseType.QuadOut)));
		yield return new WaitForSeconds(0.1f);

		Go.addTween(new GoTween(OppIsland.transform, 0.25f, new GoTweenConfig().position(new Vector3(7, 0, 0), true).setEaseType(GoEaseType.QuadIn)));
		yield return new WaitForSeconds(0.5f);

		OnOpponentUpdate();

		Go.addTween(new GoTween(OppIsland.transform, 0.25f, new GoTweenConfig().position(new Vector3(-7, 0, 0), true).setEaseType(GoEaseType.QuadIn)));
		yield return new WaitForSeconds(0.25f);

		Go.addTween(new GoTween(OppIsland.transform, 0.1f, new GoTweenConfig().position(new Vector3(1f, 0, 0), true).setEaseType(GoEaseType.QuadOut)));
		yield return new WaitForSeconds(0.1f);

		touchEnabled = true;
		Messenger.AddListener("HUNTING_RIVALS_UPDATED", OnOpponentUpdate);
	}

	/// <summary>
	/// Returns early in VS mode so the VS panel keeps the opponent it was showing.
	/// </summary>
	void OnOpponentUpdate()
	{
		if (_isVSMode)
		{
			return;
		}

		Opponent = Managers.Arena.PVPOpponent;
		OpponentNameText.text = Opponent.Name;

		Card card = Managers.Card.GetCardByID(Opponent.Commander.CardID);

		OppIsland.Init(card, Opponent.Commander.Level, 0);
		OppIsland.SetOnClick(() => { ShowOppLeaderInfoPopup(); });

		string pose = card.LeaderPictureBust;
		string flippedPortraitImageName = card.LeaderPictureBustFlipped;

		List<string> poses = new List<string>();
		// The flipped bust name is listed first. The callback mirrors the sprite with FlipX
		// whenever the loaded sprite is not the flipped one.
		poses.Add(flippedPortraitImageName);
		poses.Add(pose);
		
		ScreenUtil.SetSprite(OpponentFightPose, poses, card.CharacterBustBundleID, "CharacterBusts", (tk2dBaseSprite x) =>
		{
			OpponentFightPose.FlipX = x.CurrentSprite.name != flippedPortraitImageName;
			// Puts the bubble just above the bust: for example, extents.y 1.5 gives a height of 3
			// + 0.4 = 3.4.
			float height = OpponentFightPose.GetBounds().extents.y * 2 + 0.4f;
			OpponentSpeechBubble.transform.localPosition = new Vector3(OpponentSpeechBubble.transform.localPosition.x, height, OpponentSpeechBubble.transform.localPosition.z);
		});

		// The item reward is hidden first so an item from the previous opponent is not left
		// showing. An item appears only when there are no points, and then only the first item ID
		// is used.
		CoinRewardText.text = "+" + Opponent.GoldReward.ToString();
		ItemReward.SetActive(false);

		if (Opponent.PointsReward > 0)
		{
			BattlePointsReward.SetActive(true);
			BattlePointsRewardText.text = "+" + Opponent.PointsReward.ToString();
		}
		else
		{
			BattlePointsReward.SetActive(false);

			if (Opponent.ItemRewardIDs.Count > 0)
			{
				ServiceItemData itemData = Managers.Items.GetItem(Opponent.ItemRewardIDs[0]);

				if (itemData != null)
				{
					ItemReward.SetActive(true);
					ItemRewardAsset.LoadAsset(itemData.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
				}
			}
		}

		// The token sprite is updated only for an ID above 0; otherwise it keeps its current
		// image.
		if (Opponent.LeaderTokenIDReward > 0)
		{
			Card leaderCardData = Managers.Card.GetCardByID(Opponent.LeaderTokenIDReward);
			ScreenUtil.SetSprite(TokenRewardSprite, leaderCardData.LeaderPictureToken, leaderCardData.BundleID, "LeadersBosses");
		}

		VSPanel.FindChild("OpponentNameText").GetComponent<TextMeshPro>().text = Opponent.Name;
		// A speech bubble is shown only when its dialog is not the empty string.
		PlayerSpeechBubble.SetActive(Opponent.PlayerDialog != string.Empty);
		PlayerSpeechText.text = Opponent.PlayerDialog;
		OpponentSpeechBubble.SetActive(Opponent.OpponentDialog != string.Empty);
		OpponentSpeechText.text = Opponent.OpponentDialog;
	}

	/// <summary>
	/// Returns without touching the text when there is no event or the event is permanent. Example:
	/// 200000 seconds is more than 86400, giving floor(2.31) = 2 and "2 Days". 25000 seconds gives
	/// "06:56:40" in red, because only more than 6 full hours turns it yellow.
	/// </summary>
	void showEventTimeRemaining()
	{
		if (_event == null || _event.Permanent)
		{
			return;
		}

		_eventTimeLeft = _event.EndTime - AbstractManagers.GameTime.seconds;

		string text = string.Empty;
		Color color = Color.white;

		if (_eventTimeLeft > (60 * 60 * 24)) // More than 1 day left
		{
			int numDays = Mathf.FloorToInt(_eventTimeLeft / (60 * 60 * 24));
			text = string.Format("{0} Day{1}", numDays, numDays == 1 ? string.Empty : "s");
		}
		else if (_eventTimeLeft > 0) // Less than 1 day left
		{
			TimeSpan timeSpan = TimeSpan.FromSeconds(_eventTimeLeft);
			text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			color = timeSpan.Hours > 6 ? Color.yellow : Color.red;
		}
		else
		{
			text = LocalizationUtil.LocalizeUI("Ended");
			color = Color.red;
		}

		EventTimeRemainingText.text = text;
		EventTimeRemainingText.color = color;
	}

	/// <summary>
	/// Runs on player-data and deck messages as well as at start. It sets the VS name and the
	/// commander bust, moves the speech bubble to the bust's height, and then refreshes the
	/// practice button.
	/// </summary>
	void updatePlayer()
	{
		VSPanel.FindChild("PlayerNameText").GetComponent<TextMeshPro>().text = Managers.Player.PlayerName;

		Card commander = Managers.Card.GetCardByID(Managers.Deck.CurrentDeckCommander.CardID);

		ScreenUtil.SetSprite(PlayerFightPose, commander.LeaderPictureBust, commander.CharacterBustBundleID, "CharacterBusts", (tk2dBaseSprite x) =>
		{
			float height = PlayerFightPose.GetBounds().extents.y * 2 + 0.4f;
			PlayerSpeechBubble.transform.localPosition = new Vector3(PlayerSpeechBubble.transform.localPosition.x, height, PlayerSpeechBubble.transform.localPosition.z);
		});

		RefreshButtons();
	}

	/// <summary>
	/// Turns on VS mode first so opponent updates are ignored from here on. The background zoom
	/// lasts 6 seconds, and the other UI slides off by relative offsets. The VS panel moves -2 then
	/// +1, a net -1, while the fight poses slide 8 units toward each other.
	/// </summary>
	IEnumerator ShowVS()
	{
		Managers.Achievement.AutoShowCompleted = false;

		_isVSMode = true;
		VSBackground.alpha = 0;
		VSBackground.gameObject.SetActive(true);

		foreach (tk2dSprite tint in IslandTints)
		{
			Go.killAllTweensWithTarget(tint);
			Go.addTween(new GoTween(tint, 0.50f, new GoTweenConfig().colorProp("color", new Color(0.69f, 0.08f, 0.16f, 0.4f))));
		}

		Go.killAllTweensWithTarget(Clouds);
		Go.addTween(new GoTween(Clouds, 0.5f, new GoTweenConfig().floatProp("alpha", 0)));

		Go.killAllTweensWithTarget(VSBackground);
		Go.addTween(new GoTween(VSBackground, 0.5f, new GoTweenConfig().floatProp("alpha", 1)));

		Go.addTween(new GoTween(Background, 6, new GoTweenConfig().scale(Vector3.one * 1.2f).setEaseType(GoEaseType.QuadOut)));

		Go.addTween(new GoTween(OpponentPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -6.5f, 0), true).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(TopLeftUI, 0.2f, new GoTweenConfig().localPosition(new Vector3(-3, 0, 0), true).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(BottomLeftUI, 0.2f, new GoTweenConfig().localPosition(new Vector3(-3, 0, 0), true).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(TopRightUI, 0.2f, new GoTweenConfig().localPosition(new Vector3(3, 0, 0), true).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(TopCenterUI, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, 2.6f, 0), true).setEaseType(GoEaseType.QuadIn)));

		yield return new WaitForSeconds(0.1f);

		Go.addTween(new GoTween(VSPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, -2, 0), true).setEaseType(GoEaseType.QuadIn)));
		yield return new WaitForSeconds(0.2f);

		Go.addTween(new GoTween(VSPanel, 0.1f, new GoTweenConfig().localPosition(new Vector3(0, 1, 0), true).setEaseType(GoEaseType.QuadOut)));
		Go.addTween(new GoTween(PlayerFightPose.transform, 0.3f, new GoTweenConfig().localPosition(new Vector3(8, 0.0f, 0), true).setEaseType(GoEaseType.QuadOut)));
		Go.addTween(new GoTween(OpponentFightPose.transform, 0.3f, new GoTweenConfig().localPosition(new Vector3(-8, 0.0f, 0), true).setEaseType(GoEaseType.QuadOut)));

		// The sequence takes at least 0.1 + 0.2 + 2.5 = 2.8 seconds before it checks the flag each
		// frame. Without a battle callback it waits here until HideVS stops it.
		yield return new WaitForSeconds(2.5f);

		while (!_isNavigatingToCombat)
		{
			yield return null;
		}

		Managers.Screen.NavigateTo(TScreen.Combat);
	}

	/// <summary>
	/// Waits 1 second so the VS screen is seen before it reverses. Restoring uses absolute targets
	/// rather than reversing ShowVS's relative moves, so a ShowVS stopped partway still ends in the
	/// same layout.
	/// </summary>
	IEnumerator HideVS()
	{
		yield return new WaitForSeconds(1f);

		_isNavigatingToCombat = false;
		if (_showVSRoutine != null)
		{
			StopCoroutine(_showVSRoutine);
			_showVSRoutine = null;
		}

		foreach (tk2dSprite tint in IslandTints)
		{
			Go.killAllTweensWithTarget(tint);

			// Tints go to a platinum or normal colour depending on rank, fading over 0.5 seconds.
			if (_isPlatinumRank)
			{
				Go.addTween(new GoTween(tint, 0.50f, new GoTweenConfig().colorProp("color", new Color(1f, 1f, 0.5f, 0.4f))));
			}
			else
			{
				Go.addTween(new GoTween(tint, 0.50f, new GoTweenConfig().colorProp("color", new Color(0.4f, 0.8f, 1.0f, 0.4f))));
			}
		}

		Go.killAllTweensWithTarget(Clouds);
		Go.addTween(new GoTween(Clouds, 0.5f, new GoTweenConfig().floatProp("alpha", 1)));

		Go.killAllTweensWithTarget(VSBackground);
		Go.addTween(new GoTween(VSBackground, 0.5f, new GoTweenConfig().floatProp("alpha", 0)));

		Go.killAllTweensWithTarget(Background);
		Go.addTween(new GoTween(Background, 0.5f, new GoTweenConfig().scale(Vector3.one).setEaseType(GoEaseType.QuadOut)));

		Go.killAllTweensWithTarget(OpponentPanel);
		Go.killAllTweensWithTarget(TopLeftUI);
		Go.killAllTweensWithTarget(BottomLeftUI);
		Go.killAllTweensWithTarget(TopRightUI);
		Go.killAllTweensWithTarget(TopCenterUI);
		Go.killAllTweensWithTarget(VSPanel);
		Go.killAllTweensWithTarget(PlayerFightPose.transform);
		Go.killAllTweensWithTarget(OpponentFightPose.transform);

		Go.addTween(new GoTween(OpponentPanel, 0.2f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(TopLeftUI, 0.2f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(BottomLeftUI, 0.2f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(TopRightUI, 0.2f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(TopCenterUI, 0.2f, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(VSPanel, 0.2f, new GoTweenConfig().localPosition(new Vector3(0, 1, -0.1f)).setEaseType(GoEaseType.QuadIn)));
		Go.addTween(new GoTween(PlayerFightPose.transform, 0.3f, new GoTweenConfig().localPosition(new Vector3(-8, 0.0f, 0)).setEaseType(GoEaseType.QuadOut)));
		Go.addTween(new GoTween(OpponentFightPose.transform, 0.3f, new GoTweenConfig().localPosition(new Vector3(8, 0.0f, 0)).setEaseType(GoEaseType.QuadOut)));

		yield return new WaitForSeconds(0.5f);

		// Set only after the 0.5-second return, so input and opponent updates come back once the
		// layout has settled.
		_isVSMode = false;
		touchEnabled = true;
		Managers.Achievement.AutoShowCompleted = true;
	}

	// Win Streak
	void WinStreakInit()
	{
		// With win streaks disabled, the reward title shows in place of both streak panels.
		WinStreakPanel.gameObject.SetActive(Managers.Player.ConfigData.WinStreaksEnabled);
		WinStreakBonusPanel.gameObject.SetActive(Managers.Player.ConfigData.WinStreaksEnabled);
		RewardTitlePanel.gameObject.SetActive(!Managers.Player.ConfigData.WinStreaksEnabled);

		if (Managers.Player.ConfigData.WinStreaksEnabled)
		{
			// Counts wins only while the streak has not expired.
			int wins = Managers.Arena.PlayerPvPData.WinStreakEndTime > AbstractManagers.GameTime.seconds ? Managers.Arena.PlayerPvPData.WinStreakWins : 0;

			// When there are no current wins, a stored last_winstreak is shown one more time and
			// then deleted, so WinStreakCheck can play the exit animation over the old count. For
			// example, a stored 4 with an expired streak shows 4 and clears the key. Otherwise the
			// current wins are stored.
			if (wins == 0 && PlayerPrefs.HasKey("last_winstreak"))
			{
				int lastWinStreak = PlayerPrefs.GetInt("last_winstreak");
				wins = lastWinStreak;

				PlayerPrefs.DeleteKey("last_winstreak");
			}
			else
			{
				PlayerPrefs.SetInt("last_winstreak", wins);
			}

			float bonus = Managers.Arena.PlayerPvPData.WinStreakEndTime > AbstractManagers.GameTime.seconds ? Managers.Arena.PlayerPvPData.WinStreakBonus : 0;

			WinStreakTimerText.gameObject.SetActive(false);
			WinStreakProgress.MaxValue = Managers.Arena.PlayerPvPData.WinStreakMaxWins;
			WinStreakProgress.Value = wins;
			WinStreakProgress.progressTextFormat = LocalizationUtil.LocalizeUI("{0} wins");

			// At the cap the MAX text appears; otherwise the bonus is shown as a percentage, for
			// example 0.25 becomes "25%".
			if (WinStreakProgress.Value >= WinStreakProgress.MaxValue)
			{
				WinStreakBonusText.text = LocalizationUtil.LocalizeUI("{0}MAX{1} Win Streak Bonus").Replace("{0}", "<color=red>").Replace("{1}", "</color>");
			}
			else
			{
				WinStreakBonusText.text = LocalizationUtil.LocalizeUI("{0} Win Streak Bonus").Replace("{0}", "<color=red>" + Mathf.RoundToInt(bonus * 100) + "%</color>");
			}

			Array.ForEach(WinStreakBonusRewardIcons, x => x.gameObject.SetActive(bonus > 0));

			// A flame lights when the midpoint of its slot is below Percent. With 4 flames at 0.5,
			// flames 0 (0.125) and 1 (0.375) light, and flame 2 (0.625) does not.
			for (int i = 0; i < WinStreakFlames.Length; i++)
			{
				WinStreakFlames[i].gameObject.SetActive((i + 0.5f) / WinStreakFlames.Length < WinStreakProgress.Percent);
			}

			if (wins > 0)
			{
				WinStreakFlames[0].gameObject.SetActive(true); // Always show the first flame
				Managers.Tutorial.EventTriggered("winStreakBegun");
			}
			else
			{
				// With no wins the whole panel is hidden, and WinStreakTimer and WinStreakCheck
				// then exit at once.
				WinStreakPanel.gameObject.SetActive(false);
			}
		}
		else
		{
			Array.ForEach(WinStreakBonusRewardIcons, x => x.gameObject.SetActive(false));
		}
	}

	/// <summary>
	/// Shows whole minutes and seconds, for example 3725 seconds as "62:05". When time reaches 0 it
	/// requests a new opponent, runs WinStreakCheck unless a tutorial is active, and stops.
	/// </summary>
	IEnumerator WinStreakTimer()
	{
		if (!Managers.Player.ConfigData.WinStreaksEnabled)
		{
			yield break;
		}

		if (!WinStreakPanel.gameObject.activeSelf)
		{
			yield break;
		}

		while (true)
		{
			int seconds = Mathf.Max(0, (int)(Managers.Arena.PlayerPvPData.WinStreakEndTime - AbstractManagers.GameTime.seconds));
			TimeSpan timeSpan = TimeSpan.FromSeconds(seconds);

			WinStreakTimerText.text = string.Format("{0:D2}:{1:D2}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
			WinStreakTimerText.gameObject.SetActive(true);

			if (seconds == 0) // if timer has run out, refresh opponent, check win streak
			{
				Managers.Arena.GetArenaOpponent();

				if (!Managers.Tutorial.IsActive)
				{
					StartCoroutine(WinStreakCheck());
				}

				yield break;
			}

			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// If the streak has no wins or has expired, it plays the exit animation, waits 2 seconds,
	/// re-runs WinStreakInit and then hides the panel again. Otherwise it starts the countdown
	/// timer.
	/// </summary>
	IEnumerator WinStreakCheck()
	{
		if (!Managers.Player.ConfigData.WinStreaksEnabled)
		{
			yield break;
		}

		if (!WinStreakPanel.gameObject.activeSelf)
		{
			yield break;
		}

		if (Managers.Arena.PlayerPvPData.WinStreakWins == 0 || Managers.Arena.PlayerPvPData.WinStreakEndTime <= AbstractManagers.GameTime.seconds)
		{
			WinStreakTimerText.gameObject.SetActive(false);

			WinStreakAnimator.Play("winStreakExit");
			yield return new WaitForSeconds(2f);

			WinStreakInit();
			WinStreakPanel.gameObject.SetActive(false);
		}
		else
		{
			StartCoroutine(WinStreakTimer());
		}
	}

	void ShowWinStreakPopup()
	{
		Managers.Popup.Load<WinStreakPopup>().Init().Show();
	}

	void ShowInventoryPopup()
	{
		Managers.Popup.Load<ItemsPopup>().Init(-1).Show();
	}
}
