/*
 * Drives a two-tab PvP popup: a rankings tab filled asynchronously from the global leaderboard
 * request, and a milestones tab listing the commander cards unlockable by PvP level, followed by a
 * platinum unlock entry. Init hides the player row and unranked text, starts the rankings request
 * only when the leaderboard is enabled (otherwise it hides tab 0 and moves tab 1 into its place),
 * builds the milestones synchronously and shows the selected tab. Clicking a milestone opens a
 * lazily loaded info popup that is reused between clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class PvPLeaderboardPopup : Popup {

	public tk2dUIToggleButtonGroup Tabs;

	public GameObject RankingsPanel;
	public GameObject MilestonesPanel;
	
	public tk2dUIScrollableArea PlayerListScroller;
	public tk2dUILayoutContainerSizer PlayerListContainer;
	public LeaderboardEntryView PlayerEntry;
	public TextMeshPro UnrankedText;

	public tk2dUILayoutContainerSizer MilestonesContainer;
	public tk2dUIScrollableArea MilestonesScroller;
	
	public GameObject LeaderboardEntryPrefab;
	public GameObject PVPRewardPrefab;
	public GameObject PlatinumUnlockPrefab;

	public GameObject LeaderInfoPopupPrefab;
	
	private LeaderInfoPopup _InfoPopup;
	/// <summary>
	/// The popup is loaded on first access and marked DontDestroyOnHide, so later clicks reuse the
	/// same instance instead of loading it again.
	/// </summary>
	public LeaderInfoPopup InfoPopup {
		get {
			if (_InfoPopup == null) {
				_InfoPopup = Managers.Popup.Load<LeaderInfoPopup>(LeaderInfoPopupPrefab);
				_InfoPopup.DontDestroyOnHide = true;
			}
			return _InfoPopup;
		}
		private set {
			_InfoPopup = value;
		}
	}

	private ServicePVPPlayerData UserRank;

	public PvPLeaderboardPopup Init()
	{
		base.Init();

		PlayerEntry.gameObject.SetActive(false);
		UnrankedText.gameObject.SetActive(false);

		// Init data
		if (Managers.Arena.GetPlatinumRank() != null) {
			// The message shows one less than the platinum rank's Id; for example, Id 6 displays
			// "5".
			UnrankedText.text = LocalizationUtil.LocalizeMessage("Finish Rank Message").Replace("{0}",(Managers.Arena.GetPlatinumRank().Id-1).ToString());
		}

		if (Managers.Player.ConfigData.LeaderboardEnabled) {
			Managers.Arena.GetGlobalRankings(OnRankingsUpdated);
		} else {
			// With the leaderboard disabled, tab 0 is hidden, tab 1 takes its position, and tab 1
			// is selected, so the OnTabChange call below opens milestones.
			Tabs.ToggleBtns[0].gameObject.SetActive(false);
			Tabs.ToggleBtns[1].transform.localPosition = Tabs.ToggleBtns[0].transform.localPosition;
			Tabs.SelectedIndex = 1;
		}
		PopulateMilestones ();

		OnTabChange();

		return this;
	}

	public void OnTabChange()
	{
		ShowTab(Tabs.SelectedIndex);
	}

	public void ShowTab(int tabIndex) {
		// A hidden tab button blocks the switch, so tab 0 cannot be opened while the leaderboard
		// is disabled.
		if (!Tabs.ToggleBtns[tabIndex].gameObject.activeSelf) return;
		if (tabIndex != Tabs.SelectedIndex) Tabs.SelectedIndex = tabIndex;
		switch (tabIndex) {
		case 0: ShowRankings(true); break;
		case 1: ShowMilestones(); break;
		}
	}

	private void HideAllPanels() {
		RankingsPanel.SetActive(false);
		MilestonesPanel.SetActive(false);
	}

	private void ShowRankings(bool showGlobal) {
		HideAllPanels();
		RankingsPanel.SetActive(true);
	}

	/// <summary>
	/// Runs when the rankings request completes, which may be after the popup is gone. Unity's
	/// overloaded equality makes this == null true for a destroyed object, which stops the method
	/// before it touches destroyed children.
	/// </summary>
	private void OnRankingsUpdated(GetRankingsResponse response) {
		if (!response.Response.Result) return;
		// Set user leaderboard position
		if (this == null) return;
		// The player's own row appears when they are platinum or when no platinum rank exists;
		// otherwise the unranked message appears in its place.
		if (Managers.Arena.PlayerPvPLevelData.IsPlatinum || Managers.Arena.GetPlatinumRank() == null) {
			PlayerEntry.gameObject.SetActive(true);
			PlayerEntry.initializeForPlayer(null);
			UnrankedText.gameObject.SetActive(false);
		} else {
			PlayerEntry.gameObject.SetActive(false);
			UnrankedText.gameObject.SetActive(true);
		}

		// Leaderboard entries
		foreach(ServiceRankLeaderboardData rankData in response.Rankings) {
			// skip over 0 (unassigned) ranks
			if (rankData.Rank == 0) continue;
			
			// Each entry is parented without keeping its world position and then added to the
			// layout container, so the container's size reflects every row added.
			LeaderboardEntryView leaderboardEntry = GameObject.Instantiate(LeaderboardEntryPrefab).GetComponent<LeaderboardEntryView>();
			leaderboardEntry.initialize(rankData, null, false);
			leaderboardEntry.transform.SetParent(PlayerListContainer.transform, false);
			leaderboardEntry.IsPlayer = rankData.UserId == Managers.Player.UserID;
			PlayerListContainer.AddLayout(leaderboardEntry.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		}
		// The scroll length is read only after all rows are added, so the container's height
		// includes every entry.
		PlayerListScroller.ContentLength = PlayerListContainer.GetInnerSize().y;
	}
	
	private void PopulateMilestones() {
		List<Card> cardList = Managers.Card.GetAttainableCommanderCards();
		ServicePVPLevelData platRank = Managers.Arena.GetPlatinumRank();
		// Cards are sorted by required PvP level in ascending order, so milestones appear from the
		// earliest unlock to the latest.
		cardList = cardList.OrderBy(x => Managers.Card.GetCommanderUnlockData(x.ID).PVPLevelReq).ToList();
		foreach (Card card in cardList) {

			ServiceCommanderUnlockData unlockData = Managers.Card.GetCommanderUnlockData(card.ID);
			if (unlockData.IsReward) continue;
			
			LeaderIsland reward = GameObject.Instantiate(PVPRewardPrefab).GetComponent<LeaderIsland>();
			ScreenUtil.SetLayer(reward.gameObject, gameObject.layer);
			ServiceDeckCommanderData commander = Managers.Deck.GetCommander(card.ID);
			// Level 1 is used when the commander lookup tests false.
			reward.Init(card, commander ? commander.Level : 1);
			// An entry is locked when its requirement is above the player's level; for example, a
			// requirement of 3 at level 2 is locked and at level 3 is not.
			reward.IsLocked = reward.unlockData.PVPLevelReq > Managers.Arena.PlayerPvPData.Level;
			// reward is declared inside the loop, so each click handler captures its own entry.
			reward.SetOnClick(()=>OnLeaderRewardClicked(reward));
			MilestonesContainer.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		}

		if (platRank != null) {
			GameObject platUnlock = GameObject.Instantiate(PlatinumUnlockPrefab);
			platUnlock.SetActive(true);

			// The platinum entry stays locked until the player's level reaches platRank.Id, and
			// its text names the tier before it (Id - 1).
			if (Managers.Arena.PlayerPvPData.Level < platRank.Id) {
				platUnlock.transform.Find ("Text").gameObject.SetActive (true);
				platUnlock.transform.Find ("Lock").gameObject.SetActive (true);
				platUnlock.transform.Find ("Text").GetComponent<TextMeshPro> ().text = LocalizationUtil.LocalizeMessage ("Complete Tier {0} to unlock Secret Fight Club!", "Fight Club Unlock Message").Replace("{0}", (platRank.Id-1).ToString());
			} else {
				platUnlock.transform.Find ("Text").gameObject.SetActive (false);
				platUnlock.transform.Find ("Lock").gameObject.SetActive (false);
			}

			MilestonesContainer.AddLayout(platUnlock.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
		}

		// Milestones scroll horizontally, so the content length uses the container's width,
		// reduced by 0.8.
		MilestonesScroller.ContentLength = MilestonesContainer.GetInnerSize().x - 0.8f;
	}

	private void OnLeaderRewardClicked(LeaderIsland island) {
		InfoPopup.ShowLevel = true;
		InfoPopup.ShowXPProgress = true;
		InfoPopup.Init(new ServiceCardData(island.model, island.level), island).Show();
	}

	private void ShowMilestones() {
		HideAllPanels();
		MilestonesPanel.SetActive(true);
		AutoScrollToHero();
	}

	private void AutoScrollToHero()
	{
	}
}
