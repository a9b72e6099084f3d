/*
 * Keeps the client's list of active limited-time events and answers queries about it: which events
 * are current, claimable or bannered, and where each one leads. The list is replaced from the
 * initialization data at startup and on INITIAL_DATA_UPDATED, and from any API response carrying
 * active_events; after each replacement the guild war entry is swapped for the guild war manager's
 * own object. The Show* coroutines walk the list and open one popup at a time, waiting for each to
 * close before moving on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static DorvaDex.AbstractManagers;
using DorvaDex.Data;

[AddComponentMenu("Tyrant/Managers/Limited Time Event Manager")]
public class LTEManager : GameManager
{
	//
	// PROPS
	//
	public List<ServiceEventData> ActiveEvents { get; private set; }
	/// <summary>
	/// Filled only when an API response contains active_events, so it stays null until then; it
	/// holds the resolved effect of each event whose effect lookup succeeded.
	/// </summary>
	public List<ServiceCombatBattlegroundEffectData> ActiveBattlegroundEffects { get; private set; }
	/// <summary>
	/// Builds a new list on every read; since IsEventUnlocked returns true for every ID, it holds
	/// the same entries as ActiveEvents.
	/// </summary>
	public List<ServiceEventData> UnlockedEvents { get { return ActiveEvents.FindAll(x => IsEventUnlocked(x.EventID)); } }
	
	/// <summary>
	/// Returns the first unlocked event in list order whose Action equals 2, or null;
	/// CurrentPVPEvent below does the same for Action 1.
	/// </summary>
	public ServiceEventData CurrentPVEEvent
	{
		get
		{
			foreach (ServiceEventData e in ActiveEvents)
			{
				if (IsEventUnlocked(e.EventID) && e.Action == 2) return e;
			}
			return null;
		}
	}
	
	public ServiceEventData CurrentPVPEvent
	{
		get
		{
			foreach (ServiceEventData e in ActiveEvents)
			{
				if (IsEventUnlocked(e.EventID) && e.Action == 1) return e;
			}
			return null;
		}
	}

	/// <summary>
	/// Only the first hero squad challenge in the list is considered, so if it is locked the result
	/// is null even when a later one would qualify.
	/// </summary>
	public ServiceEventData CurrentHeroSquadEvent
	{
		get
		{
			ServiceEventData e = ActiveEvents.FirstOrDefault(x => x.Type == ServiceEventData.EventType.HeroSquadChallenge);
			return (e != null && IsEventUnlocked(e.EventID)) ? e : null;
		}
	}
	
	
	/// <summary>
	/// Set by SetDisplayedEvents and never reset here, so the event popup is offered at most once
	/// per lifetime of this manager.
	/// </summary>
	bool displayedEvents = false;
	
	//
	// MANAGER METHODS
	//
	public override void Startup() {
		// OnInitialDataUpdated reads the initialization manager's last response right away, so
		// that response must exist before Startup runs.
		ActiveEvents = new List<ServiceEventData>();
		Messenger.AddListener("INITIAL_DATA_UPDATED", OnInitialDataUpdated);
		Messenger.AddListener("GUILD_WAR_STATUS_UPDATED", OnGuildWarStatusUpdated);
		OnInitialDataUpdated();
		
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown() {
		Messenger.RemoveListener("INITIAL_DATA_UPDATED", OnInitialDataUpdated);
		Messenger.RemoveListener("GUILD_WAR_STATUS_UPDATED", OnGuildWarStatusUpdated);
		_status = TManagerStatus.Shutdown;
	}
	
	/// <summary>
	/// Each event's battleground effect is swapped for the full effect data from the combat
	/// manager, or cleared when that lookup returns null; effects with ID 0 are left as they are.
	/// </summary>
	public override void OnAPIResponse(JSONObject json) {
		if (json.HasField("active_events")) {
			ActiveEvents = json.ToJSONList<ServiceEventData>("active_events");
			ActiveBattlegroundEffects = new List<ServiceCombatBattlegroundEffectData>();
			foreach (ServiceEventData ev in ActiveEvents) {
				if (Managers.Initialization.LastResponse != null && ev.BGE != null && ev.BGE.EffectID != 0) {
					ServiceCombatBattlegroundEffectData bge = Managers.Combat.GetBattlegroundEffect(ev.BGE.EffectID);
					if (bge != null) {
						ActiveBattlegroundEffects.Add(bge);
						ev.BGE = bge;
					} else {
						ev.BGE = null;
					}
				}
			}
			// The list was just rebuilt from JSON, so the guild war entry must be replaced again
			// before listeners hear EVENTS_UPDATED.
			OnGuildWarStatusUpdated();
			Messenger.Broadcast("EVENTS_UPDATED");
		}
	}
	
	private void OnInitialDataUpdated() {
		ActiveEvents = Managers.Initialization.LastResponse.EventData;
		OnGuildWarStatusUpdated();
	}
	
	/// <summary>
	/// While a guild war is running, removes every guild war entry and appends the guild war
	/// manager's object, copying the rewards from the first removed entry so they survive the swap.
	/// </summary>
	private void OnGuildWarStatusUpdated() {
		if (Managers.GuildWar != null && Managers.GuildWar.CurrentGuildWar != null) {
			ServiceEventData currentGuildWar = ActiveEvents.Find(x => x.Type == ServiceEventData.EventType.GuildWar);
			ActiveEvents.RemoveAll(x => x.Type == ServiceEventData.EventType.GuildWar);
			ActiveEvents.Add(Managers.GuildWar.CurrentGuildWar);
			
			// check if we have event rewards
			if (currentGuildWar != null) {
				Managers.GuildWar.CurrentGuildWar.MilestoneRewards = currentGuildWar.MilestoneRewards;
				Managers.GuildWar.CurrentGuildWar.EventRewards = currentGuildWar.EventRewards;
			}
		}
	}
	
	public ServiceEventData GetEvent (int EventID) {
		ServiceEventData e = ActiveEvents.Find(x => x.EventID == EventID);
		return e;
	}

	/// <summary>
	/// CycleID 0 means any cycle. Example: with current cycle 5 and previous cycle 4, asking for 4
	/// returns PreviousCycle and asking for 3 returns null.
	/// </summary>
	public ServiceEventData GetEvent(int EventID, int CycleID) {
		ServiceEventData e = ActiveEvents.Find(x => x.EventID == EventID);
		if (CycleID == 0 || e.CycleID == CycleID) {
			return e;
		} else if (e.PreviousCycle != null && e.PreviousCycle.CycleID == CycleID) {
			return e.PreviousCycle;
		}
		return null;
	}
	
	public ServiceEventData GetGuildSiegeEvent() {
		return ActiveEvents.FirstOrDefault(x => x.Type == ServiceEventData.EventType.GuildRaid);
	}
	
	public List<ServiceEventData> GetUnlockedNewsEvents() {
		List<ServiceEventData> events = ActiveEvents.FindAll(e => IsEventUnlocked(e.EventID) && HasEventBanner(e.EventID));
		return events;
	}

	// returns time left in seconds for active event - does not check for nonsense
	// results for event not active yet, etc
	public int EventTimeLeft(int EventID) {
		ServiceEventData agEvent = GetEvent(EventID);

		if (agEvent == null) return 0;
		if (agEvent.Permanent) return 0;
		
		// Example: EndTime 1000 at GameTime.seconds 940 gives 60; past the end the negative
		// difference becomes 0, the same value returned for unknown and permanent events.
		int timeLeftSec = (int)(agEvent.EndTime - GameTime.seconds);
		return (timeLeftSec > 0) ? timeLeftSec : 0;
	}
	
	/// <summary>
	/// 1001 counts as an event mission, 1000 does not.
	/// </summary>
	public bool IsEventMission(int MissionID) {
		return (MissionID > 1000);
	}
	
	/// <summary>
	/// Returns true for every ID, so each filter here that calls it lets all events through this
	/// check.
	/// </summary>
	public bool IsEventUnlocked(int EventID) {
		return true;
	}
	
	public bool HasEventBanner(int EventID) {
		return GetEvent(EventID).HasBanner;
	}
	
	public bool HasUnclaimedEventRewards(int EventID) {
		ServiceEventData agEvent = GetEvent(EventID);
		return HasUnclaimedEventRewards(agEvent);
	}

	/// <summary>
	/// Claimable means not yet claimed, a non-empty reward list, a time after ClaimStartTime and
	/// not after ClaimEndTime, and some score; guild wars use the guild's rank and the player's
	/// personal points instead of the event's own.
	/// </summary>
	public bool HasUnclaimedEventRewards(ServiceEventData e) {
		if (e == null) {
			return false;
		}
		if (e.HasClaimed) {
			return false;
		}
		if (e.EventRewards == null || e.EventRewards.Count == 0) {
			return false;
		}
		if (e.ClaimStartTime >= GameTime.seconds || e.ClaimEndTime < GameTime.seconds) {
			// event rewards can only be claimed during a certain time window.
			return false;
		}
		int points = (e.Type == ServiceEventData.EventType.GuildWar) ? e.GuildWarData.PersonalPoints : e.Points;
		int rank = (e.Type == ServiceEventData.EventType.GuildWar) ? e.GuildWarData.GuildRank : e.Rank;
		if (points == 0 && rank == 0) {
			return false;
		}
		// A tier matches when it has no rank limit (MinRank 0) or the player's rank is at or above
		// it, and points reach MinPoints. Example: rank 3 with 500 points meets MinRank 5,
		// MinPoints 100; an unranked player (rank 0) only meets tiers with MinRank 0.
		ServiceEventRewardData validRewards = e.EventRewards.Find(x => (x.MinRank == 0 || (rank > 0 && rank <= x.MinRank)) && points >= x.MinPoints);
		return (!e.HasClaimed && validRewards != null);
	}
	
	public ServiceEventData GetTopPriorityStoreItem() {
		List<ServiceEventData> eventsByPriority = ActiveEvents;
		// OrderBy returns a new list, so ActiveEvents keeps its order; the key sorts by Priority,
		// then EventID while IDs stay below 10000: priority 2, ID 37 gives 20037, ahead of
		// priority 3, ID 5 at 30005.
		eventsByPriority = eventsByPriority.OrderBy(x => x.Priority*10000 + x.EventID).ToList();
		foreach (ServiceEventData ev in eventsByPriority) {
			if (ev.StoreItem > 0 && ev.ShowThumbnail) {
				return ev;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Each entry is {EventID, CycleID}; the previous cycle is checked only when the current one
	/// has nothing to claim, so each event adds at most one entry.
	/// </summary>
	public List<int[]> EventsWithUnclaimedRewards() {
		List<int[]> retval = new List<int[]>();
		foreach (ServiceEventData evt in ActiveEvents) {
			if (HasUnclaimedEventRewards(evt.EventID)) {
				retval.Add(new int[] { evt.EventID, evt.CycleID });
			} else if (HasUnclaimedEventRewards(evt.PreviousCycle)) {
				retval.Add(new int[] { evt.EventID, evt.PreviousCycle.CycleID });
			}
		}
		return retval;
	}
	
	/// <summary>
	/// Returns 0 when no event has claimable rewards.
	/// </summary>
	public int EventWithUnclaimedRewards() {
		ServiceEventData e = ActiveEvents.Find(x => HasUnclaimedEventRewards(x.EventID));
		return (e != null ? e.EventID : 0);
	}
	
	/// <summary>
	/// eventType 0 matches any type.
	/// </summary>
	public int EventWithUnclaimedMilestoneRewards(int eventType = 0) {
		ServiceEventData e = ActiveEvents.Find(x => (eventType == 0 || x.Type == eventType) && HasUnclaimedEventMilestoneRewards(x.EventID));
		return (e != null ? e.EventID : 0);
	}
	
	public void GetEventRankings(int EventID, System.Action<GetRankingsResponse> callback) {
		StartCoroutine(Service.GetEventRankings(EventID, (GetRankingsResponse res) => {
			if (callback != null) callback(res);	
		}));
	}
	
	/// <summary>
	/// Yielding the started coroutine lets the caller resume only after the service call finishes;
	/// the three methods below work the same way.
	/// </summary>
	public IEnumerator ClaimEventRewards(int EventID, System.Action<ClaimEventRewardsResponse> callback) {
		yield return StartCoroutine(Service.ClaimEventRewards(EventID, callback));
	}
	
	public IEnumerator ClaimCyclingEventRewards(int EventID, int CycleID, System.Action<ClaimEventRewardsResponse> callback) {
		yield return StartCoroutine(Service.ClaimCyclingEventRewards(EventID, CycleID, callback));
	}
	
	public IEnumerator ClaimMilestoneRewards(int EventID, System.Action<ClaimEventRewardsResponse> callback) {
		yield return StartCoroutine(Service.ClaimEventMilestoneRewards(EventID, callback));
	}
	
	public IEnumerator ClaimCyclingMilestoneRewards(int EventID, int CycleID, System.Action<ClaimEventRewardsResponse> callback) {
		yield return StartCoroutine(Service.ClaimCyclingEventMilestoneRewards(EventID, CycleID, callback));
	}
	
	public bool ShouldDisplayEvents() {
		return (!displayedEvents && Managers.Player.ConfigData.DisplayEventPopup);
	}
	
	/// <summary>
	/// The time and the EventSeen_ flags go to PlayerPrefs and survive restarts, while
	/// displayedEvents does not.
	/// </summary>
	public void SetDisplayedEvents() {
		displayedEvents = true;
		PlayerPrefs.SetString("last_event_popup_shown", GameTime.seconds.ToString());
		foreach (ServiceEventData e in Managers.Events.GetUnlockedNewsEvents()) {
			PlayerPrefs.SetInt("EventSeen_"+e.EventID, 1);
		}
	}
	
	public void GoToEvent(int EventID, string origin = "direct") {
		ServiceEventData agEvent = GetEvent(EventID);
		// For guild siege and guild war, when already on the home screen a message is broadcast
		// instead of navigating.
		switch (agEvent.Action) {
			case (int)ServiceEventData.EventAction.Battle_PvP:
				Managers.Screen.NavigateTo(TScreen.PvP);
				break;
			case (int)ServiceEventData.EventAction.Battle_PvE:
				Managers.Screen.NavigateTo(TScreen.EventMap);
				break;
			case (int)ServiceEventData.EventAction.GuildRaid_PvE:
				if (Managers.Screen.CurrentScreen == TScreen.Home) {
					Messenger.Broadcast("GO_TO_GUILD_SIEGE");
				} else {
					Managers.Screen.NavigateTo(TScreen.GuildSiege);
				}
				break;
			case (int)ServiceEventData.EventAction.GuildWarfare_PvP:
				if (Managers.Screen.CurrentScreen == TScreen.Home) {
					Messenger.Broadcast("GO_TO_GUILD_WAR");
				} else {
					Managers.Screen.NavigateTo(TScreen.GuildWar);
				}
				break;
			default: 
				// Unmatched actions fall back in order: a store item wins over a challenge, a
				// challenge over a hero squad challenge, which opens only once the squad is
				// unlocked; anything else just closes the top popup.
				if (agEvent.StoreItem > 0) {
					Messenger<int, string>.Broadcast("DISPLAY_STORE_ITEM", agEvent.StoreItem, origin);
				} else if (agEvent.Type == ServiceEventData.EventType.Challenge) {
					if (Managers.Screen.CurrentScreen == TScreen.Home) {
						Messenger<int>.Broadcast("SHOW_CHALLENGES", agEvent.EventID);
					} else {
						Dictionary<string, string> goToParams = new Dictionary<string, string>();
						goToParams.Add("SHOW_CHALLENGES", agEvent.EventID.ToString());
						Managers.Screen.NavigateTo(TScreen.Home, goToParams);
					}
				} else if (agEvent.Type == ServiceEventData.EventType.HeroSquadChallenge 
					&& Managers.HeroTraining.IsSquadUnlocked()) {
					Managers.Screen.NavigateTo(TScreen.HeroSquad);
				} else {
					Managers.Popup.HideTopPopup();
				}
				break;
		}	
	}

	/// <summary>
	/// Unlike HasUnclaimedEventRewards, only the claim end is checked and each milestone has its
	/// own IsClaimed flag, so one matching unclaimed milestone returns true.
	/// </summary>
	public bool HasUnclaimedEventMilestoneRewards(int EventID) {
		ServiceEventData agEvent = GetEvent(EventID);
		if (agEvent.MilestoneRewards == null || agEvent.MilestoneRewards.Count == 0) {
			return false;
		}
		if (agEvent.ClaimEndTime < GameTime.seconds) {
			// event rewards can only be claimed during a certain time window.
			return false;
		}
		foreach (ServiceEventRewardData r in agEvent.MilestoneRewards) {
			int rank = (agEvent.Type == ServiceEventData.EventType.GuildWar) ? agEvent.GuildWarData.GuildRank : agEvent.Rank;
			int score = (agEvent.Type == ServiceEventData.EventType.GuildWar) ? agEvent.GuildWarData.PersonalPoints : agEvent.Points;
			bool hasValidRank = (r.MinRank == 0 || (rank > 0 && rank <= r.MinRank));
			if (!r.IsClaimed && r.MinPoints <= score && hasValidRank) {
				return true;
			}
		}
		return false;
	}
	public IEnumerator ShowCompleteMilestoneRewards(int eventType = 0) {
		int EventID;
		int PrevID = 0;
		// Stopping when the same ID comes back twice in a row keeps a popup closed without
		// claiming from reopening endlessly.
		while ((EventID = EventWithUnclaimedMilestoneRewards(eventType)) != 0 && EventID != PrevID) {
			//coroutine async block
			PrevID = EventID;
			EventMilestoneCompletePopup popup = Managers.Popup.Load<EventMilestoneCompletePopup>();
			popup.Init(GetEvent(EventID)).ShowOrQueue();
			
			while (Managers.Popup.popupIsOpen) {
				yield return null;
			}
		}
	}
	
	public IEnumerator ShowCompleteEventRewards() {
		if (Managers.Player.ConfigData.MailClaimEnabled) {
			yield break;
		}
		List<int[]> eventIDs = Managers.Events.EventsWithUnclaimedRewards();
		bool wait = false;
		foreach (int[] eventID in eventIDs) {
			// Each popup opens after a half-second pause, and the loop waits for its claim
			// callback, not for it to hide, before the next pair.
			yield return new WaitForSeconds(0.5f);
			wait = true;
			EventClaimRewardsPopup popup = Managers.Popup.Load<EventClaimRewardsPopup>();
			popup.Init(eventID[0], eventID[1]);
			popup.setOnClaimed(delegate {
				wait = false;
			});
			popup.Show();
			while (wait) {
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Shows at most one interstitial per call: the first DisplayPopup event whose last view,
	/// stored as event_viewed_&lt;ID&gt;, is older than its frequency.
	/// </summary>
	public IEnumerator ShowEventInterstitialPopup() {
		bool wait = false;
		foreach (ServiceEventData eventData in ActiveEvents) {
			if (eventData.DisplayPopup) {
				// check if needs to display ad
				int eventLastShownTime = PlayerPrefs.GetInt("event_viewed_" + eventData.EventID, 0);
				// 24 hours becomes 86400 seconds; a missing key reads as 0, so an event never
				// shown before qualifies. The new time is saved before the popup opens.
				if ((GameTime.seconds - eventLastShownTime) > (eventData.DisplayPopupFrequencyHours * 60 * 60)) {
					// need to show popup
					PlayerPrefs.SetInt("event_viewed_" + eventData.EventID, (int)(GameTime.seconds));
					wait = true;
					EventInterstitialPopup popup = Managers.Popup.Load <EventInterstitialPopup>();
					popup.Init(eventData);
					popup.setOnHide(delegate (Popup a) {
						wait = false;
					});
					popup.Show();
					while (wait) {
						yield return null;
					}
					break;
				}
			}
		}
		yield return null;
	}

	public List<ServiceEventData> GetChallenges() {
		return ActiveEvents.FindAll(x => x.Type == ServiceEventData.EventType.Challenge && x.ClaimEndTime >= GameTime.seconds && x.ChallengeData != null);
	}

	/// <summary>
	/// Unknown IDs give false here and in the two checks below.
	/// </summary>
	public bool IsChallengeEvent(int EventID) {
		ServiceEventData evt = GetEvent(EventID);
		if (evt == null)
			return false;
		return evt.Type == ServiceEventData.EventType.Challenge && evt.ChallengeData != null;
	}

	public bool IsGuildWarEvent(int EventID) {
		ServiceEventData evt = GetEvent(EventID);
		if (evt == null)
			return false;

		return (evt.Type == ServiceEventData.EventType.GuildWar && evt.GuildWarData != null);
	}

	public bool IsBrawlEvent(int EventID) {
		ServiceEventData evt = GetEvent(EventID);
		if (evt == null)
			return false;
		return evt.Type == ServiceEventData.EventType.Brawl;
	}

	bool _isUpdating;

	// update cycle challenges
	public Coroutine UpdateCyclingChallenges(System.Action callback = null) {
		// A call made while a request is in flight starts nothing, returns null and never invokes
		// its callback; the InitResponse is ignored.
		if (!_isUpdating) {
			_isUpdating = true;
			return StartCoroutine(Service.UpdateGame((InitResponse response) => {
				_isUpdating = false;
				if (callback != null){
					callback();
				}
			}));
		}
		return null;
	}
}
