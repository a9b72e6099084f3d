/*
 * Drives the event map screen for the current PvE event. At Start it binds the first campaign's
 * missions to the map node views in order and gives each node a tap handler. Once the
 * screen-loaded message arrives, a startup coroutine shows achievements, claims event rewards,
 * marks nodes locked or open, animates a newly unlocked node and shows any post-battle prompt.
 * Tapping an open node opens a mission popup, which can play intro or outro speech or start the
 * mission, with an unseen intro shown first. Touch input is switched off through the shared screen
 * flag during these sequences and back on at their end, and Update sends the player home once a
 * timed event expires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class EventMapSceneController : MonoBehaviour
{
	//  POPUPS
	public const string PARAM_POPUP = "Popup";
	public const string PARAM_ARENA_POPUP = "ArenaPopup";
	public const string PARAM_RESEARCH_POPUP = "ResearchPopup";
	public const string PARAM_UPGRADE_POPUP = "UpgradePopup";
	public const string PARAM_SHOP_POPUP = "ShopPopup";
	public const string PARAM_SHOP_PROMPT = "ShopPrompt";
	public const string PARAM_EDIT_DECK_POPUP = "EditDeckPopup";
	public const string PARAM_OUTRO = "Outro";

	// UNITY INSPECTOR FIELDS
	public TMPro.TextMeshPro CampaignNameText;
	/// <summary>
	/// Hidden while a speech popup is showing and shown again when the speech sequence ends.
	/// </summary>
	public GameObject UIContainer;
	/// <summary>
	/// Filled in array order from the campaign's mission list. Array order is also path order,
	/// since each node's PreviousNode is the node before it.
	/// </summary>
	public MapNodeView[] MapNodes;
	public GameObject BossSelectPopupPrefab;

	/// <summary>
	/// Set in Start and cleared in Update once the event expires, so the expiry popup is built only
	/// once.
	/// </summary>
	private ServiceEventData CurrentEvent;

	/// <summary>
	/// Proxies the screen manager's flag, so turning it off here blocks input screen-wide until
	/// something sets it back.
	/// </summary>
	public bool touchEnabled
	{
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}

	private void Start() 
	{
		// Both listeners are removed in OnDestroy.
		Messenger.AddListener(GameEvent.SCREEN_LOADED, OnScreenLoaded);
		Messenger.AddListener(GameEvent.BACK_BUTTON_PRESSED, GoBack);

		CurrentEvent = Managers.Events.CurrentPVEEvent;

		int missionCounter = 0;
		// Only the first campaign of the event is placed on this map.
		List<Mission> missions = Managers.Mission.CampaignMissions(CurrentEvent.Campaigns[0]);
		foreach (Mission mission in missions)
		{
			MapNodes[missionCounter].CampaignID= Managers.Events.CurrentPVEEvent.Campaigns[0];
			MapNodes[missionCounter].MissionID = mission.ID;
			MapNodes[missionCounter].IsFirstMissionInCampaign = missionCounter == 0;
			Card boss = Managers.Card.GetCardByID(mission.CommanderID);
			MapNodes[missionCounter].Picture = boss.LeaderPictureNode;

			// The handler receives the node's mission and campaign IDs. A non-null
			// unlocked-mission record means the player may open that mission.
			MapNodes[missionCounter].SetOnAction((int missionID, int campaignID) => {
				ServiceMissionData missionData = Managers.Mission.UnlockedMissionData(missionID);
				if (missionData != null)
				{
					ShowMissionPopup(missionID);
				}
				else
				{
					// The text is chosen by lock level: a locked campaign gets the campaign
					// message, and a locked mission inside an open campaign gets the mission
					// message.
					string message = Managers.Mission.IsCampaignLocked(campaignID)
						? LocalizationUtil.getLocalizedString(
							"Messages/Complete Campaign Message",
							"Complete previous campaigns to unlock this location.")
						: LocalizationUtil.getLocalizedString(
							"Messages/Complete Mission Message",
							"Complete previous missions to unlock this mission.");
					
					// Touch is disabled while the message shows and restored when it hides.
					Managers.Popup.Message(
						message,
						(Popup popup) => touchEnabled = false,
						(Popup popup) => touchEnabled = true, 
						4f);
				}
			});

			// Binding stops once every node is filled. With 7 missions and 5 nodes only the first
			// 5 missions appear, and with fewer missions than nodes the extra nodes keep their
			// inspector values.
			missionCounter++;
			if (missionCounter >= MapNodes.Length)
			{
				break;
			}
		}

		ShowCampaignTitle(CurrentEvent.Campaigns[0]);
	}

	private IEnumerator AutoCloseMissionPopupAndPlayMissionCutscene(BossSelectPopup popup, Mission m, bool showIntro, bool showOutro)
	{
		// Input stays off from the hide through the whole cutscene and comes back only in the
		// callback, after the mission popup is reopened.
		touchEnabled = false;
		popup.Hide();
		yield return new WaitForSeconds(0.5f);
		PlayMissionCutscene(m, showIntro, showOutro, () => {
			ShowMissionPopup(m.ID);
			touchEnabled = true;
		});
	}

	private void Update()
	{
		// Runs every frame. A permanent event never expires here, and clearing CurrentEvent below
		// stops the check from firing again.
		if (CurrentEvent != null && !CurrentEvent.Permanent && CurrentEvent.EndTime <= DorvaDex.AbstractManagers.GameTime.seconds)
		{
			CurrentEvent = null;
			string title = LocalizationUtil.getLocalizedString(
				"Messages/Event Over",
				"");
			string message = LocalizationUtil.getLocalizedString(
				"Messages/Event Over Message",
				"");
			string btnTxt = LocalizationUtil.getLocalizedString(
				"UI Text/OK",
				"");
			CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
			popup.Init(title, message, btnTxt, null, null, false, true);
			// Closing the popup by any path returns to the home screen; the action button only
			// hides it.
			popup.setOnHide((Popup x) => {
				NavigateTo(TScreen.Home);
			});
			popup.setOnAction((CallToActionPopup x) => x.Hide());
			popup.ShowOrQueue();
		}
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener(GameEvent.BACK_BUTTON_PRESSED, GoBack);
		Messenger.RemoveListener(GameEvent.SCREEN_LOADED, OnScreenLoaded);
	}

	private void OnScreenLoaded()
	{
		StartCoroutine(StartRoutine());
	}

	private IEnumerator StartRoutine()
	{
		// Input stays blocked for the whole sequence and is restored only at the end, just before
		// SCENE_READY.
		touchEnabled = false;

		yield return StartCoroutine(Managers.Achievement.ShowCompletedAchievements());

		// A positive ID names an event with unclaimed rewards; zero or below skips the claim.
		int EventID = Managers.Events.EventWithUnclaimedRewards();
		if(EventID > 0)
		{
			yield return new WaitForSeconds(0.5f);

			// Cleared by the reward popup's hide handler, or at once when the claim fails or
			// returns no rewards. The loop below polls it once per frame.
			bool wait = true;

			yield return Managers.Events.ClaimEventRewards(EventID, 
				(response) => 
			{
				if (response.Response.Result && response.rewards != null)
				{
					wait = true;
					
					RewardPopup popup = Managers.Popup.Load<RewardPopup>();
					popup.Init(
						response.rewards,
						null,
						true,
						"UI/lanvimex_crate_open",
						LocalizationUtil.LocalizeUI("Event Rewards", null));

					popup.setOnHide((Popup x) =>
					{
						wait = false;
					});
					popup.Show();
				}
				else
				{
					wait = false;
				}
			});

			while(wait)
			{
				yield return null;
			}
		}

		// Maps mission ID to node. Mission IDs must be distinct, because Dictionary.Add throws on
		// a duplicate key.
		Dictionary<int, MapNodeView> nodeDict = new Dictionary<int, MapNodeView>();
		int lastMissionID = 0;
		for (int i = 0; i < MapNodes.Length; i++)
		{
			nodeDict.Add(MapNodes[i].MissionID, MapNodes[i]);
			if (i > 0)
			{
				MapNodes[i].PreviousNode = MapNodes[i-1];
			}

			Mission mission = Managers.Mission.GetMission(MapNodes[i].MissionID);
			ServiceMissionData missionData = Managers.Mission.UnlockedMissionData(MapNodes[i].MissionID);

			// A missing unlocked-mission record means the node is locked.
			if (missionData == null)
				MapNodes[i].IsLocked = true;
			else
			{
				// A node with unlocked data is still shown locked if it is the mission just
				// unlocked, and it is not taken as lastMissionID; the tween further down plays on
				// that node. lastMissionID ends as the last open node in array order, or 0 if
				// there is none.
				MapNodes[i].IsLocked = MapNodes[i].MissionID == Managers.Mission.UnlockedMissionID;
				if (!MapNodes[i].IsLocked)
				{
					lastMissionID = MapNodes[i].MissionID;
				}
			}
		}
		// This prefers the last mission the player visited and falls back to the latest unlocked
		// node. If neither is on the map, no node is highlighted.
		MapNodeView highlightedNode = nodeDict.ContainsKey(Managers.Mission.LastMissionID) ? nodeDict[Managers.Mission.LastMissionID] : (nodeDict.ContainsKey(lastMissionID) ? nodeDict[lastMissionID] : null);

		// Runs only when the newly unlocked mission is on this map. It waits, plays that node's
		// unlock tween, waits for the tween's duration, then records the mission as the last one
		// so the next visit highlights it.
		if (nodeDict.ContainsKey(Managers.Mission.UnlockedMissionID))
		{
			yield return new WaitForSeconds(0.5f);

			highlightedNode = nodeDict[Managers.Mission.UnlockedMissionID];
			AbstractGoTween tween = highlightedNode.UnlockTween();
			tween.play();
			yield return new WaitForSeconds(tween.duration);
			Managers.Mission.LastMissionID = Managers.Mission.UnlockedMissionID;
		}

		// The POPUP_PROMPT screen parameter picks one post-battle suggestion. An unknown value
		// leaves popup null, so nothing is shown.
		Popup popup = null;
		if (Managers.Screen.ScreenParams.ContainsKey("POPUP_PROMPT"))
		{
			switch (Managers.Screen.ScreenParams["POPUP_PROMPT"])
			{
			case "SHOP_PROMPT":
				popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Shop", false);
				((PostBattleSuggestionPopup)popup).setOnAction(x => {
					Popup shopPopup = Managers.Popup.Load<ShopPopup>().Init(0, "shop", "home_screen");
					shopPopup.ShowOrQueue();
				});
				break;
			case "RESEARCH_PROMPT":
				popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Research", false);
				((PostBattleSuggestionPopup)popup).setOnAction(x => NavigateTo(TScreen.Research));
				break;
			case "UPGRADE_PROMPT":
				popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Upgrade", false);
				((PostBattleSuggestionPopup)popup).setOnAction(x => NavigateTo(TScreen.EditDeck));
				break;
			case "ARENA_PROMPT":
				popup = Managers.Popup.Load<PostBattleSuggestionPopup>().Init("Arena", false);
				((PostBattleSuggestionPopup)popup).setOnAction(x => NavigateTo(TScreen.PvP));
				break;
			}
		}

		// Cleared here so the unlock animation and that node's locked state happen once per
		// unlock; the next load treats the mission as an ordinary open node.
		Managers.Mission.UnlockedMissionID = 0;

		if (popup != null)
		{
			popup.Show();
		}
		
		touchEnabled = true;
		Messenger.Broadcast(GameEvent.SCENE_READY);
	}

	private void ShowMissionPopup(int missionID)
	{
		// Loaded from the inspector prefab rather than the default popup for the type.
		BossSelectPopup popup = Managers.Popup.Load<BossSelectPopup>(BossSelectPopupPrefab).Init(missionID);
		popup.setOnPlayCutscene((Mission m, bool showIntro, bool showOutro) => {
			StartCoroutine(AutoCloseMissionPopupAndPlayMissionCutscene(popup, m, showIntro, showOutro));
		});
		// The hide handler is set before Hide is called, so the mission start, or its intro,
		// happens only after the boss popup has closed.
		popup.setOnStartBattle(id => {
			popup.setOnHide(a => {
				touchEnabled = false;
				// An unseen intro that has speech shows the intro popup, which then marks it seen
				// and starts the mission. An unseen intro without speech is marked seen at once.
				if (Managers.Mission.IsUnseenMissionIntro(id))
				{
					Mission m = Managers.Mission.GetMission(id);
					if (m.IntroSpeech != null)
					{
						ShowMissionIntroPopup(m);
					}
					else
					{
						Managers.Mission.MarkSeenMissionIntro(id);
						StartMission(id);
					}
				}
				else
				{
					StartMission(id);
				}
			});
			popup.Hide();
		});
		
		popup.Show();
	}

	private void ShowMissionIntroPopup(Mission m)
	{
		// The intro's action marks the intro seen before starting the mission, so it is not shown
		// again.
		CharacterSpeechPopup popup = Managers.Popup.Load<CharacterSpeechPopup>().Init(m.IntroSpeech.Lines, true);
		popup.setOnShow((Popup x) => {
			UIContainer.SetActive(false);
			touchEnabled = false;
		});
		popup.setOnAction(() => {
			Managers.Mission.MarkSeenMissionIntro(m.ID);
			StartMission(m.ID);
		});
		popup.Show();
	}

	private void PlayMissionCutscene(Mission m, bool showIntro, bool showOutro, Action callback = null)
	{
		// showIntro picks the intro lines and otherwise the outro lines. Tracing the flags:
		// (true,false) plays the intro only, (false,true) the outro only, and (true,true) the
		// intro, then the outro chained after it hides. UIContainer and the optional callback are
		// handled only after the last popup hides.
		CharacterSpeechPopup popup = Managers.Popup.Load<CharacterSpeechPopup>().Init(showIntro ? m.IntroSpeech.Lines : m.OutroSpeech.Lines, false);
		popup.setOnShow((Popup x) => {
			UIContainer.SetActive(false);
		});
		popup.setOnHide(a => {
			if (showIntro && showOutro)
			{
				CharacterSpeechPopup outroPopup = Managers.Popup.Load<CharacterSpeechPopup>().Init(m.OutroSpeech.Lines, false);
				outroPopup.setOnHide(b => {
					UIContainer.SetActive(true);
					if (callback != null)
					{
						callback();
					}
				});
				outroPopup.Show();
			}
			else
			{
				UIContainer.SetActive(true);
				if (callback != null)
				{
					callback();
				}
			}
		});
		popup.Show();
	}

	private void StartMission(int missionID)
	{
		// Input stays off until navigation. The combat screen opens whatever the response holds.
		touchEnabled = false;
		Managers.Mission.StartMission(
			missionID,
			response => NavigateTo(TScreen.Combat));
	}

	// BUTTON ACTIONS

	public void GoBack()
	{
		Managers.Screen.NavigateTo(TScreen.Home);
	}

	public void GoToShop()
	{
		Popup shopPopup = Managers.Popup.Load<ShopPopup>().Init(0, "shop", "home_screen");
		shopPopup.Show();
	}

	public void ShowInfoPopup()
	{
		EventInfoPopup popup = Managers.Popup.Load<EventInfoPopup>().Init(Managers.Events.CurrentPVEEvent);
		popup.Show();
	}
	
	public void ShowComingSoonPopup()
	{
		// Show 'coming soon!' message.
		string title = LocalizationUtil.getLocalizedString(
			"Messages/Coming Soon!",
			"");
		string message = LocalizationUtil.getLocalizedString(
			"Messages/Coming Soon Message",
			"");
		string btnTxt = LocalizationUtil.getLocalizedString(
			"UI Text/OK",
			"");
		CallToActionPopup popup = Managers.Popup.Load<CallToActionPopup>();
		popup.Init(title, message, btnTxt, null, null, false, true);
		
		popup.Show();
	}

	// END BUTTON ACTIONS

	private void NavigateTo(TScreen screen, Dictionary<string, string> screenParams = null)
	{
		Managers.Screen.NavigateTo(screen, screenParams, false, false);
	}

	private void ShowCampaignTitle(int campaignID)
	{
		Campaign campaign = Managers.Mission.GetCampaign(campaignID);
		CampaignNameText.text = campaign.Name;
	}
}
