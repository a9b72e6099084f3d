/*
 * Runs the guild siege screen, which shows the player's guild's current siege match according to
 * the siege phase. Start hides every element and loads the reward, info, deck, rankings and island
 * popups once, keeping them alive across hides for reuse. On transition in it fetches siege
 * history if none is cached and starts a one-second loop that refreshes siege status whenever the
 * phase changes and no popup is open. Each status or history update message rebuilds the screen by
 * hiding all elements, then showing only those that fit the phase, participation, match state and
 * the player's officer rank. Button handlers open the popups or send join and defense-deck
 * requests, with touch disabled until each answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using UnityEngine;

public class GuildSiegeSceneController : MonoBehaviour 
{
	// UNITY INSPECTOR FIELDS
	public GuildSiegeMatchDisplay CurrentMatchDisplay;
	public GuildSiegeVictoryDefeat VictoryDefeat;
	public GameObject PlayerIslandsContainer;
	public GameObject OpponentIslandsContainer;
	public GuildSiegeIsland[] PlayerIslands;
	public GuildSiegeIsland[] OpponentIslands;
	public GameObject OpponentWaitingText;
	public GameObject OfficerWaitingText;
	public tk2dUIProgressBar EnergyBar;
	public GameObject JoinPic;
	public tk2dUIItem JoinButton;
	public tk2dUIItem ChangeButton;
	public tk2dUIItem DeckButton;
	public GameObject PopupButtons;
	public GameObject PlayerRankingsTab;
	public GameObject OpponentRankingsTab;
	public GuildChatButton GuildChatButton;
	public TMPro.TextMeshPro PlayerGuildName;
	public tk2dSprite PlayerGuildFlag;
	public TMPro.TextMeshPro OppGuildName;
	public tk2dSprite OppGuildFlag;

	private ServiceEventData _eventData;
	private ServiceSiegeStatusData _siegeData;
	/// <summary>
	/// The last phase acted on. The status rebuild and EventTimer both write it, and EventTimer
	/// compares the live phase against it.
	/// </summary>
	private TSiegePhase _eventPhase;
	private EventRewardTiersPopup _rewardsPopup;
	private EventInfoPopup _infoPopup;
	private DeckSelectPopup _deckPopup;
	private GuildSiegeMatchRankingsPopup _rankingsPopup;
	private GuildSiegeIslandPopup _islandPopup;

	/// <summary>
	/// Set the first time a rebuild for a non-participating guild requests history, so later
	/// rebuilds, including those run by history updates, do not request it again.
	/// </summary>
	private bool _historyUpdated;

	private bool touchEnabled
	{
		get { return Managers.Screen.TouchEnabled; }
		set { Managers.Screen.TouchEnabled = value; }
	}

	/// <summary>
	/// Status and history updates both route to the same rebuild. Every listener added here is
	/// removed in OnDestroy.
	/// </summary>
	private void Awake()
	{
		Messenger.AddListener(GameEvent.SCREEN_TRANSITION_IN, ScreenTransitionIn);
		Messenger.AddListener(GameEvent.SCREEN_TRANSITION_OUT, ScreenTransitionOut);
		Messenger.AddListener(GameEvent.SCREEN_LOADED, OnScreenLoaded);
		Messenger.AddListener(GameEvent.GUILD_SIEGE_STATUS_UPDATED, OnGuildSiegeStatusUpdated);
		Messenger.AddListener(GameEvent.GUILD_SIEGE_HISTORY_UPDATED, OnGuildSiegeStatusUpdated);
		Messenger.AddListener(GameEvent.BACK_BUTTON_PRESSED, GoBack);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener(GameEvent.SCREEN_TRANSITION_IN, ScreenTransitionIn);
		Messenger.RemoveListener(GameEvent.SCREEN_TRANSITION_OUT, ScreenTransitionOut);
		Messenger.RemoveListener(GameEvent.SCREEN_LOADED, OnScreenLoaded);
		Messenger.RemoveListener(GameEvent.GUILD_SIEGE_STATUS_UPDATED, OnGuildSiegeStatusUpdated);
		Messenger.RemoveListener(GameEvent.GUILD_SIEGE_HISTORY_UPDATED, OnGuildSiegeStatusUpdated);
		Messenger.RemoveListener(GameEvent.BACK_BUTTON_PRESSED, GoBack);
	}

	private void Start()
	{
		// Everything starts hidden until the first status update decides what to show.
		CurrentMatchDisplay.gameObject.SetActive(false);
		VictoryDefeat.gameObject.SetActive(false);
		PlayerIslandsContainer.SetActive(false);
		OpponentIslandsContainer.gameObject.SetActive(false);
		OpponentWaitingText.SetActive(false);
		OfficerWaitingText.SetActive(false);
		EnergyBar.gameObject.SetActive(false);
		JoinButton.gameObject.SetActive(false);
		ChangeButton.gameObject.SetActive(false);
		PopupButtons.SetActive(false);
		DeckButton.gameObject.SetActive(false);
		PlayerRankingsTab.SetActive(false);
		OpponentRankingsTab.SetActive(false);

		// DontDestroyOnHide keeps each popup alive, so the same instance is re-initialised and
		// shown on every button press.
		_rewardsPopup = Managers.Popup.Load<EventRewardTiersPopup>();
		_rewardsPopup.DontDestroyOnHide = true;
		_infoPopup = Managers.Popup.Load<EventInfoPopup>();
		_infoPopup.DontDestroyOnHide = true;
		_deckPopup = Managers.Popup.Load<DeckSelectPopup>().Init(0, string.Empty);
		// The hide handler sends a defense-deck change only when the choice differs.
		_deckPopup.setOnHide(OnDeckPopupHide);
		_deckPopup.DontDestroyOnHide = true;
		_rankingsPopup = Managers.Popup.Load<GuildSiegeMatchRankingsPopup>();
		_rankingsPopup.DontDestroyOnHide = true;
		_islandPopup = Managers.Popup.Load<GuildSiegeIslandPopup>();
		_islandPopup.DontDestroyOnHide = true;

		GuildChatButton.SetOnAction(ShowGuildChatPopup);
	}

	private void OnScreenLoaded()
	{
		StartCoroutine(StartRoutine());
	}    

	private IEnumerator StartRoutine()
	{		
		touchEnabled = true;
		Messenger.Broadcast(GameEvent.SCENE_READY);
		yield break;
	}

	private void ScreenTransitionIn()
	{
		touchEnabled = false;
		StartCoroutine(TransitionInAnimation());
	}

	private void ScreenTransitionOut()
	{
		touchEnabled = false;
		StartCoroutine(TransitionOutAnimation());
	}

	private IEnumerator TransitionInAnimation()
	{
		// Touch is enabled at once, while the history fetch and the phase timer run in the
		// background.
		touchEnabled = true;

		// History is fetched only when none is cached.
		if (Managers.GuildSiege.SiegeHistory.Count == 0)
		{
			Managers.GuildSiege.GetGuildSiegeHistory();
		}

		// EventTimer loops forever and ends with this component, since Unity stops a
		// MonoBehaviour's coroutines when it is destroyed.
		StartCoroutine(EventTimer());

		yield break;
	}

	private IEnumerator TransitionOutAnimation()
	{
		yield break;
	}

	private void RefreshSiegeStatus()
	{
		StartCoroutine(RefreshRoutine());
	}

	private IEnumerator RefreshRoutine()
	{
		// Input is blocked and a loading popup is shown until the status request finishes.
		touchEnabled = false;
		
		LoadingPopup loading = Managers.Popup.Loading();

		// In the Over phase, cycling challenges are updated before the status request.
		if (Managers.GuildSiege.GetSiegePhase() == TSiegePhase.Over) 
		{
			yield return Managers.Events.UpdateCyclingChallenges();
		}

		yield return Managers.GuildSiege.GetGuildSiegeStatus();

		touchEnabled = true;
		loading.Hide();
	}

	private void OnGuildSiegeStatusUpdated()
	{
		// Every element is hidden first, so a rebuild never leaves elements from an earlier phase
		// on screen.
		CurrentMatchDisplay.gameObject.SetActive(false);
		VictoryDefeat.gameObject.SetActive(false);
		OpponentWaitingText.SetActive(false);
		OfficerWaitingText.SetActive(false);
		EnergyBar.gameObject.SetActive(false);
		JoinButton.gameObject.SetActive(false);
		PlayerIslandsContainer.SetActive(false);
		OpponentIslandsContainer.SetActive(false);
		ChangeButton.gameObject.SetActive(false);
		PlayerRankingsTab.SetActive(false);
		OpponentRankingsTab.SetActive(false);
		PopupButtons.SetActive(false);
		JoinPic.gameObject.SetActive(false);
		DeckButton.gameObject.SetActive(false);

		// The leader counts as an officer here; this rank gates the join and change buttons.
		bool isOfficer = Managers.Guild.PlayerIsOfficer || Managers.Guild.PlayerIsLeader;

		_eventData = Managers.GuildSiege.SiegeEvent;
		_siegeData = Managers.GuildSiege.SiegeStatus;

		// Without both event and status data the screen stays fully hidden.
		if (_siegeData == null || _eventData == null)
			return;

		CurrentMatchDisplay.gameObject.SetActive(true);
		CurrentMatchDisplay.initialize(_eventData, _siegeData, 0, 0);
		PopupButtons.SetActive(true);

		_eventPhase = Managers.GuildSiege.GetSiegePhase();

		// Enemy location stats are shown only outside Battle, Scoring and Ended, for example
		// during OptIn or Matchmaking.
		bool showEnemyLocationStats = !(_eventPhase == TSiegePhase.Battle || _eventPhase == TSiegePhase.Scoring || _eventPhase == TSiegePhase.Ended);

		PlayerGuildName.transform.parent.gameObject.SetActive(false);
		OppGuildName.transform.parent.gameObject.SetActive(false);
		// Guild names and flags appear only during Matchmaking or OptIn. The opponent's name and
		// flag appear only once the guild participates and has a nonzero opponent ID.
		if (_eventPhase == TSiegePhase.Matchmaking || _eventPhase == TSiegePhase.OptIn)
		{
			PlayerGuildName.transform.parent.gameObject.SetActive(true);
			PlayerGuildName.text = Managers.Guild.Guild.Name;
			PlayerGuildFlag.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);

			if (_siegeData.IsParticipating && _siegeData.OpponentGuildID != 0)
			{
				OppGuildName.transform.parent.gameObject.SetActive(true);
				OppGuildName.text = _siegeData.OpponentGuildName;
				OppGuildFlag.SetSprite(Managers.Guild.GetIcon(_siegeData.OpponentGuildIcon).Name);
			}
		}

		// The branches are checked in order. Ended or Scoring shows the result to participants;
		// OptIn without participation shows the join button to officers and a waiting text to
		// others; any other phase with participation shows islands, energy and deck controls.
		if (_eventPhase == TSiegePhase.Ended || _eventPhase == TSiegePhase.Scoring)
		{
			if (_siegeData.IsParticipating)
			{
				VictoryDefeat.gameObject.SetActive(true);
				VictoryDefeat.Init(_siegeData);
			}
		}
		else if (_eventPhase == TSiegePhase.OptIn && !_siegeData.IsParticipating)
		{
			if (isOfficer)
			{
				JoinButton.gameObject.SetActive(true);
			}
			else
			{
				OfficerWaitingText.SetActive(true);
			}

			JoinPic.SetActive(true);
		}
		else if (_siegeData.IsParticipating)
		{
			PlayerIslandsContainer.SetActive(true);

			// Island views beyond the location count are not initialised. With 5 views and 3
			// locations, views 3 and 4 keep whatever state they had.
			for (int i = 0; i < PlayerIslands.Length; i++)
			{
				if (i < _siegeData.Locations.Count)
				{
					PlayerIslands[i].Init(_siegeData.Locations[i], false, showEnemyLocationStats);
				}
			}
			EnergyBar.gameObject.SetActive(true);
			// The bar spans 0 to MaxAttacks and is filled to NumAttacks.
			EnergyBar.MaxValue = _siegeData.MaxAttacks;
			EnergyBar.Value = _siegeData.NumAttacks;
			DeckButton.gameObject.SetActive(true);

			if (_siegeData.IsMatched)
			{
				OpponentIslandsContainer.gameObject.SetActive(true);

				for (int i = 0; i < OpponentIslands.Length; i++)
				{
					if (i < _siegeData.EnemyLocations.Count)
					{
						OpponentIslands[i].Init(_siegeData.EnemyLocations[i], true, showEnemyLocationStats);
					}
				}
			}
			else
			{
				OpponentWaitingText.SetActive(true);
			}

			// Officers can change islands in any participating phase except Battle.
			if (_eventPhase != TSiegePhase.Battle && isOfficer)
			{
				ChangeButton.gameObject.SetActive(true);
			}
		}

		if (!_siegeData.IsParticipating)
		{
			JoinPic.SetActive(true);

			if (!_historyUpdated)
			{
				_historyUpdated = true;
				Managers.GuildSiege.GetGuildSiegeHistory();
			}
		}

		// && binds tighter than ||, so the tabs show for participants in Battle, or for anyone in
		// Ended or Scoring.
		if (_siegeData.IsParticipating && _eventPhase == TSiegePhase.Battle
				|| (_eventPhase == TSiegePhase.Ended || _eventPhase == TSiegePhase.Scoring))
		{
			PlayerRankingsTab.SetActive(true);
			OpponentRankingsTab.SetActive(true);
		}
	}

	// BUTTON ACTIONS
	public void GoBack()
	{
		Managers.Screen.NavigateTo(TScreen.Home);
	}

	public void ShowGuildChatPopup()
	{
		// Opens an external guild chat window rather than an in-game popup.
		KongregateAPI api = KongregateAPI.GetAPI();
		api.Mobile.OpenKongregateWindow("guild_chat");
	}

	public void ShowHistoryPopup()
	{
		GuildSiegeHistoryPopup guildHistoryPopup = Managers.Popup.Load<GuildSiegeHistoryPopup>();
		guildHistoryPopup.Init();
		guildHistoryPopup.Show();
	}

	public void OnIslandClick(tk2dUIItem button)
	{
		GuildSiegeIsland island = button.GetComponent<GuildSiegeIsland>();
		// The clicked item must carry a GuildSiegeIsland component. Its location data and side
		// fill the shared island popup.
		_islandPopup.Init(_eventData, island.LocationData, island.IsOpponent).Show();
	}

	public void OnOptInClick(tk2dUIItem button)
	{
		// Input stays off until the join request calls back; the callback ignores its argument.
		touchEnabled = false;
		LoadingPopup loading = Managers.Popup.Loading(string.Empty, null, null, false);
		Managers.GuildSiege.JoinGuildSiege(
			(x) =>
			{
				touchEnabled = true;
				loading.Hide();
			});
	}

	public void ShowRewardsPopup()
	{
		_rewardsPopup.Init(Managers.GuildSiege.SiegeEvent, 0);
		_rewardsPopup.Show();
	}

	public void ShowEventPopup()
	{
		_infoPopup.Init(Managers.GuildSiege.SiegeEvent);
		_infoPopup.Show();
	}

	public void ShowSelectDeckPopup()
	{
		if (_siegeData == null)
			return;

		_deckPopup.Init(_siegeData.DefenseDeckID, LocalizationUtil.LocalizeUI("Defense Deck Selection")).Show();
	}

	private void OnDeckPopupHide(Popup popup)
	{
		if (_siegeData == null)
			return;

		// Closing the popup without a new choice sends no request.
		if (_deckPopup.SelectedDeckID == _siegeData.DefenseDeckID)
			return;

		touchEnabled = false;

		LoadingPopup loading = Managers.Popup.Loading();
		Managers.GuildSiege.SetGuildSiegeDefenseDeck(_deckPopup.SelectedDeckID,
			(x) =>
		{
			loading.Hide();
			touchEnabled = true;
		});
	}

	public void ShowIslandSelectPopup()
	{
		Managers.Popup.Load<SiegeIslandsSelectPopup>().Init(_siegeData).Show();
	}
	// END BUTTON ACTIONS

	private IEnumerator EventTimer()
	{
		TSiegePhase phase = TSiegePhase.None;
		while (true)
		{
			phase = Managers.GuildSiege.GetSiegePhase();
			// Polls once a second. A phase change while a popup is open is handled after it
			// closes, because _eventPhase is updated only when the refresh runs.
			if (phase != _eventPhase && !Managers.Popup.popupIsOpen)
			{
				_eventPhase = phase;
				RefreshSiegeStatus();
			}
			yield return new WaitForSeconds(1f);
		}
	}

	public void ShowMatchRankings()
	{
		_rankingsPopup.Init(Managers.GuildSiege.SiegeEvent, false, PlayerRankingsTab).Show();
	}

	public void ShowOpponentMatchRankings()
	{
		_rankingsPopup.Init(Managers.GuildSiege.SiegeEvent, true, OpponentRankingsTab).Show();
	}

	public void ShowSiegeTutorial()
	{
		Managers.Tutorial.ActivateTutorial(760);
	}
}
