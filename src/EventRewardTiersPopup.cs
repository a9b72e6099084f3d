/*
 * Shows an event's reward tiers, milestone tiers and battle rewards in tabs, with a live countdown
 * and a details panel for whichever tier is selected. Init stores the event, works out the
 * player's rank, points, current tier and current milestone, and lays out the tab buttons.
 * OnAfterShow then builds the tier lists and opens the chosen tab. Tab changes are ignored until
 * that build finishes. SelectTier fills the details panel and the horizontal rewards strip;
 * ScrollToRewardTier and ScrollToMilestoneTier call it when a tab opens, and tapping a tier calls
 * it too.
 */
using UnityEngine;
using System.Linq;
using TMPro;
using DorvaDex;
using LanviMex.Utils;

public class EventRewardTiersPopup : Popup
{
	public TextMeshPro TimeRemainingText;
	public EventPointsDisplay PointsDisplay;
	public EventRankDisplay RankDisplay;
	public TextMeshPro TitleText;
	public GameObject RankRequirement;
	public TextMeshPro RankRequirementText;
	public AssetPrefab RankRequirementIcon;
	public tk2dSprite RankRequirementBadge;
	public GameObject RankRequirementBadgeFrame;
	public GameObject PointsRequirement;
	public tk2dUIProgressBar PointsRequirementProgress;
	public AssetPrefab PointsRequirementIcon;
	public TextMeshPro TierMessageText;
	public GameObject RewardDetailsContainer;
	public tk2dUIScrollableArea RewardsScroller;
	public tk2dUILayoutContainerSizer RewardsContainer;
	public tk2dUIScrollableArea RewardTiersScroller;
	public tk2dUILayoutContainerSizer RewardTiersContainer;
	public tk2dUIScrollableArea MilestoneTiersScroller;
	public tk2dUILayoutContainerSizer MilestoneTiersContainer;
	public ChallengeRewardDisplay BattleRewards;
	public tk2dUIToggleButtonGroup Tabs;
	public GameObject RewardsPanel;
	public GameObject MilestonesPanel;
	public GameObject BattleRewardsPanel;
	public GameObject RewardDetailsPanel;
	public GameObject RewardTierPrefab1;
	public GameObject RewardTierPrefab2;
	public GameObject RewardPrefab;
	public GameObject MaxFusionPreviewPopupPrefab;

	/// <summary>
	/// Tier entry whose details are shown; SelectTier uses it to skip a repeat tap and to clear the
	/// old highlight.
	/// </summary>
	private EventRewardTier _selectedTier;
	/// <summary>
	/// Seconds until the event ends, counted down each frame by Update; zero or less stops the
	/// countdown.
	/// </summary>
	private float _eventTimeLeft = 0;

	private ServiceEventData _event;
	private int _rank;
	private int _points;
	/// <summary>
	/// Lowest-numbered reward tier the player qualifies for, or the highest tier if none qualify;
	/// Init sets it and showRewards scrolls to it.
	/// </summary>
	private int _currentTier;
	/// <summary>
	/// Highest-numbered milestone tier the player qualifies for, or 1 if none qualify.
	/// </summary>
	private int _currentMilestone;
	/// <summary>
	/// Stays false until OnAfterShow has built the lists, so OnTabChange cannot show panels that
	/// are still empty.
	/// </summary>
	private bool _initialized;

	public EventRewardTiersPopup Init(ServiceEventData eventData, int tab = 0)
	{
		base.Init();

		_event = eventData;

		_eventTimeLeft = _event.EndTime - AbstractManagers.GameTime.seconds;


    // Guild wars take rank from the guild and points from the player's own score; guild sieges
    // take the siege rank from the siege manager; other events use the event's own rank and
    // points.
    switch(_event.Type){
      case ServiceEventData.EventType.GuildWar:
        _rank = _event.GuildWarData.GuildRank;
        _points = _event.GuildWarData.PersonalPoints;
        break;
      case ServiceEventData.EventType.GuildSiege:
        _rank = Managers.GuildSiege.GetSiegeRank();
        _points = _event.Points;
        break;
      default:
        _rank = _event.Rank;
        _points = _event.Points;
        break;
    }

		_initialized = false;

		// Starts at 1000 so any qualifying tier replaces it. If nothing qualifies, the Min below
		// drops it to the highest tier. Example: tiers 1–5 with only 3, 4 and 5 reachable gives 3;
		// none reachable gives 5.
		_currentTier = 1000;
		int maxTier = 1;
		for (int i = 0; i < _event.EventRewards.Count; i++)
		{
			ServiceEventRewardData rewardData = _event.EventRewards[i];
			// A smaller rank number is better, and MinRank is the worst rank a tier accepts; 0
			// means no rank limit. A rank of 0 fails every ranked tier. Example: rank 7 passes
			// MinRank 10 but fails MinRank 5.
			bool isRankTierCheck = (rewardData.MinRank == 0 || (_rank > 0 && !(_rank > rewardData.MinRank)));
			bool canClaim = isRankTierCheck && (!(_points < rewardData.MinPoints));

			if(maxTier < rewardData.Tier)
			{
				maxTier = rewardData.Tier;
			}

			if(canClaim && _currentTier > rewardData.Tier)
			{
				_currentTier = rewardData.Tier;
			}
		}
		_currentTier = Mathf.Min(_currentTier, maxTier);
		_currentMilestone = 1;
		// Unlike reward tiers, milestones keep the highest qualifying tier, since each milestone
		// is reached in turn as points grow.
		for (int i = 0; i < _event.MilestoneRewards.Count; i++)
		{
			ServiceEventRewardData rewardData = _event.MilestoneRewards[i];
			bool isRankTierCheck = (rewardData.MinRank == 0 || (_rank > 0 && !(_rank > rewardData.MinRank)));
			bool canClaim = isRankTierCheck && (!(_points < rewardData.MinPoints));
			if(canClaim && _currentMilestone < rewardData.Tier)
			{
				_currentMilestone = rewardData.Tier;
			}
		}

		// Header info
		PointsDisplay.initialize(_event);
		RankDisplay.initialize(_event);

    // Guild events show the player's guild badge and frame as the rank icon; other events show the
    // event's rank asset, or the default one when the event has none.
    if(_event.Type == ServiceEventData.EventType.GuildWar || _event.Type == ServiceEventData.EventType.GuildSiege)
		{
			RankRequirementBadge.gameObject.SetActive(true);
			RankRequirementBadge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
			RankRequirementBadgeFrame.SetActive(true);
			RankRequirementIcon.gameObject.SetActive(false);
		}
		else
		{
			RankRequirementBadge.gameObject.SetActive(false);
			RankRequirementBadgeFrame.SetActive(false);
			RankRequirementIcon.gameObject.SetActive(true);

			if(_event.RankAsset != null)
			{
				RankRequirementIcon.LoadAsset(_event.RankAsset);
			}
			else
			{
				RankRequirementIcon.LoadAsset("EventRankIcon");
      }
		}

		if(_event.PointsAsset != null)
		{
			PointsRequirementIcon.LoadAsset(_event.PointsAsset);
		}
		else
		{
			PointsRequirementIcon.LoadAsset("EventPointsIcon");
		}

		// Reward Details
		RewardDetailsContainer.SetActive(false);
		_selectedTier = null;

		// Each tab is shown only when it has content: reward tiers, milestone tiers, or a
		// challenge event for battles.
		Tabs.ToggleBtns[(int)RewardTab.Rewards].gameObject.SetActive(_event.EventRewards.Count > 0);
		Tabs.ToggleBtns[(int)RewardTab.Milestones].gameObject.SetActive(_event.MilestoneRewards.Count > 0);
		Tabs.ToggleBtns[(int)RewardTab.Battles].gameObject.SetActive(Managers.Events.IsChallengeEvent(_event.EventID));

		// Tabs are 2.76 units wide and packed from the left. Milestones moves into slot 0 when
		// Rewards is hidden, and Battles goes after however many tabs come before it. Example:
		// Rewards hidden and Milestones shown puts Battles at 2.76.
		Tabs.ToggleBtns[(int)RewardTab.Milestones].transform.localPosition = new Vector3
		(
			Tabs.ToggleBtns[(int)RewardTab.Rewards].gameObject.activeSelf ? 2.76f : 0f,
			0f,
			0f
		);

		float tabSpace = 0f;

		if(Tabs.ToggleBtns[(int)RewardTab.Rewards].gameObject.activeSelf)
		{
			tabSpace += 2.76f;
		}

		if(Tabs.ToggleBtns[(int)RewardTab.Milestones].gameObject.activeSelf)
		{
			tabSpace += 2.76f;
		}

		Tabs.ToggleBtns[(int)RewardTab.Battles].transform.localPosition = new Vector3
		(
			tabSpace,
			0f,
			0f
		);

		hideAllPanels();

		// OnTabChange returns early here because _initialized is false, so this tab only takes
		// effect when OnAfterShow reads SelectedIndex.
		Tabs.SelectedIndex = tab;

		return this;
	}

	/// <summary>
	/// Refreshes the countdown once the popup is live; it is skipped when Init has not yet given an
	/// event.
	/// </summary>
	void Start()
	{
		if(_event != null)
		{
			_eventTimeLeft = _event.EndTime - AbstractManagers.GameTime.seconds;
			showTimeRemaining();
		}
	}

	void Update()
	{
		if(_eventTimeLeft <= 0)
		{
			return;
		}

		_eventTimeLeft -= Time.deltaTime;

		// Redraws only when the next frame, at the same frame time, would cross a whole second,
		// not every frame. Example: 5.02 left with 0.03 per frame gives floor 4 < 5, so the text
		// refreshes.
		if(Mathf.Floor(_eventTimeLeft - Time.deltaTime) < Mathf.Floor(_eventTimeLeft))
		{
			showTimeRemaining();
		}
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();

		RewardTiersContainer.Clear();
		bool highlightFound = false;

		// Tiers are sorted by number so that the first qualifying one found is the best, and only
		// that one is highlighted.
		foreach(ServiceEventRewardData tier in _event.EventRewards.OrderBy(x => x.Tier))
		{
			// Tiers that need both a rank and a points total use the second prefab.
			GameObject prefab = (tier.MinRank > 0 && tier.MinPoints > 0) ? RewardTierPrefab2 : RewardTierPrefab1;

			EventRewardTier rewardTier = (Instantiate(prefab) as GameObject).GetComponent<EventRewardTier>();
			rewardTier.init(tier, false);
			rewardTier.SetOnTap( (rewardData)=>
			{
				SelectTier(rewardTier);
			});

			if(!highlightFound)
			{
				bool isRankTierCheck = (tier.MinRank == 0 || (_rank > 0 && !(_rank > tier.MinRank)));
				rewardTier.IsHighlighted = isRankTierCheck && (!(_points < rewardTier.model.MinPoints));
				highlightFound = rewardTier.IsHighlighted;
			}

			RewardTiersContainer.AddLayout( rewardTier.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem() );
		}

    // ContentLength must be set before showRewards, because ScrollToRewardTier clamps against it.
    RewardTiersScroller.ContentLength = RewardTiersContainer.GetInnerSize().y;

    if((int)Tabs.SelectedIndex == (int)RewardTab.Rewards)
		{
			showRewards();
		}

		MilestoneTiersContainer.Clear();
		highlightFound = false;

		// Milestones keep their list order. highlightFound is never updated in this loop, so every
		// milestone the player qualifies for is highlighted.
		foreach(ServiceEventRewardData tier in _event.MilestoneRewards)
		{
			GameObject prefab = (tier.MinRank > 0 && tier.MinPoints > 0) ? RewardTierPrefab2 : RewardTierPrefab1;

			EventRewardTier rewardTier = (Instantiate(prefab) as GameObject).GetComponent<EventRewardTier>();
			rewardTier.init(tier, true);
			rewardTier.SetOnTap( (rewardData)=>
			{
				SelectTier(rewardTier);
			});

			if(!highlightFound)
			{
				bool isRankTierCheck = (tier.MinRank == 0 || (_rank > 0 && !(_rank > tier.MinRank)));
				rewardTier.IsHighlighted = isRankTierCheck && (!(_points < rewardTier.model.MinPoints));
			}

			MilestoneTiersContainer.AddLayout( rewardTier.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem() );
		}

		MilestoneTiersScroller.ContentLength = MilestoneTiersContainer.GetInnerSize().y;

		if((int)Tabs.SelectedIndex == (int)RewardTab.Milestones)
		{
			showMilestones();
		}

		if(Managers.Events.IsChallengeEvent(_event.EventID))
		{
			BattleRewards.initialize(_event);
		}

		if((int)Tabs.SelectedIndex == (int)RewardTab.Battles)
		{
			showBattleRewards();
		}

		// From here on, OnTabChange switches panels directly.
		_initialized = true;
	}

	public void OnTabChange()
	{
		if(!_initialized)
		{
			return;
		}

    switch(Tabs.SelectedIndex)
		{
			case (int)RewardTab.Rewards: showRewards(); break;
			case (int)RewardTab.Milestones: showMilestones(); break;
			case (int)RewardTab.Battles: showBattleRewards(); break;
		}
  }

	/// <summary>
	/// Permanent events have no end time, so their countdown text is left as it is.
	/// </summary>
	void showTimeRemaining()
	{
		if(_event == null || _event.Permanent)
		{
			return;
		}

		// Once the time runs out, the countdown shows the localized "Ended" text.
		ScreenUtil.ShowCountdown(TimeRemainingText, Mathf.RoundToInt(_eventTimeLeft), LocalizationUtil.LocalizeUI("Ended"));
	}

	void showRewards()
	{
		hideAllPanels();
		// Scrolls to and selects the current tier, so the details panel opens filled in rather
		// than empty.
		ScrollToRewardTier(_currentTier, true);
		RewardDetailsPanel.SetActive(true);
		RewardsPanel.SetActive(true);
	}

	void showMilestones()
	{
		hideAllPanels();
		ScrollToMilestoneTier(_currentMilestone, true);
		RewardDetailsPanel.SetActive(true);
		MilestonesPanel.SetActive(true);
	}

	void showBattleRewards()
	{
		hideAllPanels();
		// Battle rewards have no per-tier details, so the details panel is hidden along with the
		// other panels.
		RewardDetailsPanel.SetActive(false);
		BattleRewardsPanel.SetActive(true);
	}

	void hideAllPanels()
	{
		RewardsPanel.SetActive(false);
		MilestonesPanel.SetActive(false);
		BattleRewardsPanel.SetActive(false);
	}

	void SelectTier(EventRewardTier tier)
	{
		// already selected
		if(_selectedTier == tier)
		{
			return;
		}

		// deselect current if any
		if(_selectedTier != null)
		{
			_selectedTier.IsSelected = false;
		}

		// set selected
		_selectedTier = tier;
		_selectedTier.IsSelected = true;

		// Populate Details
		RewardDetailsContainer.SetActive(true);
		TitleText.text = tier.TitleText.text + " " + LocalizationUtil.LocalizeUI("Rewards");

		string tierMessage = string.Empty;

		// Only highlighted (qualifying) tiers get a status message. On the Rewards tab it depends
		// on whether the event has ended and whether rewards were claimed; on any other tab it
		// reports the milestone as claimed.
		if(tier.IsHighlighted)
		{
			if((int)Tabs.SelectedIndex == (int)RewardTab.Rewards)
			{
				if(_eventTimeLeft <= 0)
				{
					tierMessage = _event.HasClaimed ? LocalizationUtil.LocalizeUI("Event Rewards Claimed!") : LocalizationUtil.LocalizeUI("Rewards will be given out soon!");
				}
				else
				{
					tierMessage = LocalizationUtil.LocalizeUI("Claim Rewards When the Event Ends!");
				}
			}
			else
			{
				tierMessage = LocalizationUtil.LocalizeUI("Milestone Rewards Claimed!");
			}
		}

		TierMessageText.text = tierMessage;

		int rankPointsReqCount = 0;

		if(tier.model.MinRank > 0)
		{
			RankRequirement.SetActive(true);
			// Shows a range when a better bound exists. Example: MaxRank 4 and MinRank 10 give
			// "#4-10"; MaxRank 0 gives "#10".
			string rankReqText = "#" + tier.model.MinRank;
			// check for max
			if (tier.model.MaxRank > 0 && tier.model.MaxRank < tier.model.MinRank)
			{
				rankReqText = string.Format("#{0}-{1}",tier.model.MaxRank, tier.model.MinRank);
			}
			RankRequirementText.text = rankReqText;
			rankPointsReqCount++;
		}
		else
		{
			RankRequirement.SetActive(false);
		}

		if(tier.model.MinPoints > 0)
		{
			PointsRequirement.SetActive(true);
			// The bar fills toward the tier's points target, so it is full once _points reaches
			// MinPoints.
			PointsRequirementProgress.MaxValue = tier.model.MinPoints;
			PointsRequirementProgress.Value = _points;
			rankPointsReqCount++;
		}
		else
		{
			PointsRequirement.SetActive(false);
		}

		// With both requirements shown they sit side by side (-2.20 and 0.25). With one shown, the
		// visible one moves near the centre.
		RankRequirement.transform.localPosition = new Vector3
		(
			rankPointsReqCount > 1 ? -2.20f : -0.70f,
			RankRequirement.transform.localPosition.y,
			RankRequirement.transform.localPosition.z
		);

		PointsRequirement.transform.localPosition = new Vector3
		(
				rankPointsReqCount > 1 ? 0.25f : -0.85f,
				PointsRequirement.transform.localPosition.y,
				PointsRequirement.transform.localPosition.z
		);

		PopulateRewardsScroller(tier.model);
	}

	void ScrollToRewardTier(int tier, bool selectTier = false)
	{
		foreach(var layoutItem in RewardTiersContainer.layoutItems)
		{
			if(layoutItem.gameObj.GetComponent<EventRewardTier>().model.Tier == tier)
			{
				if(selectTier)
				{
					SelectTier(layoutItem.gameObj.GetComponent<EventRewardTier>());
				}

				// Turns the entry's downward position into a scroll offset, clamped between 0 and
				// the last full page. Example: an entry at y -12 with margin 0.5, content 30 and
				// view 10 gives 11.5.
				float pos = -layoutItem.gameObj.transform.localPosition.y - RewardTiersContainer.margin.y;
				float maxPos = Mathf.Max(RewardTiersScroller.ContentLength - RewardTiersScroller.VisibleAreaLength, 0f);
        pos = Mathf.Min(Mathf.Max(pos, 0f), maxPos);

				// An offset of 0 leaves the current scroll position as it is. If no entry matches
				// the tier, nothing is selected or scrolled.
				if(pos > 0)
				{
					var ryPos = RewardTiersScroller.contentContainer.transform.localPosition;
					ryPos.y = pos;
					RewardTiersScroller.contentContainer.transform.localPosition = ryPos;
				}
				break;
			}
		}
	}

	void ScrollToMilestoneTier(int tier, bool selectTier = false)
	{
		foreach(var layoutItem in MilestoneTiersContainer.layoutItems)
		{
			if(layoutItem.gameObj.GetComponent<EventRewardTier>().model.Tier == tier)
			{
				if(selectTier)
				{
					SelectTier(layoutItem.gameObj.GetComponent<EventRewardTier>());
				}

				// Same offset and clamping as for reward tiers, using the milestone scroller's
				// sizes.
				float pos = -layoutItem.gameObj.transform.localPosition.y - MilestoneTiersContainer.margin.y;
				float maxPos = Mathf.Max(MilestoneTiersScroller.ContentLength - MilestoneTiersScroller.VisibleAreaLength, 0f);
        pos = Mathf.Min(Mathf.Max(pos, 0f), maxPos);

				if(pos > 0)
				{
					var myPos = MilestoneTiersScroller.contentContainer.transform.localPosition;
					myPos.y = pos;
					MilestoneTiersScroller.contentContainer.transform.localPosition = myPos;
				}
				break;
			}
		}
	}

	void PopulateRewardsScroller(ServiceEventRewardData rewardData)
	{
		RewardsContainer.Clear();

		// Builds one entry per reward in the tier's Ordered list, so the rewards appear in that
		// order.
		foreach(ServiceEventRewardData.RewardOrder order in rewardData.Ordered)
		{
			EventReward reward = (Instantiate(RewardPrefab) as GameObject).GetComponent<EventReward>();
			reward.init(rewardData, order.Type, order.Index);

			RewardsContainer.AddLayout( reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem() );

			if(order.Type == EventReward.RewardType.Card)
			{
				// Card rewards open a full card preview built from the id and level of the card
				// view inside the entry; other rewards show their description in a message popup.
				reward.SetOnTap( (a)=>
				{
					CardViewFull view = reward.RewardContainer.GetComponentInChildren<CardViewFull>();
					ServiceCardData model = new ServiceCardData(view.cardID, view.level);
					MaxFusionPreviewPopup popup = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
					popup.Init(model, view).Show();
				});
			}
			else
			{
				reward.SetOnTap( (a)=>
				{
					Managers.Popup.Message(reward.Description, null, null, 4f);
				});
			}
		}

		// This strip scrolls sideways, so it is sized by width and reset to the left edge for each
		// new tier.
		RewardsScroller.ContentLength = RewardsContainer.GetInnerSize().x;
		Vector3 aPos = RewardsScroller.contentContainer.transform.localPosition;
		aPos.x = 0;
		RewardsScroller.contentContainer.transform.localPosition = aPos;
	}

	/// <summary>
	/// Picks help text by event type and open tab. Guild sieges use one text for every tab. On the
	/// Battles tab, non-siege events fall through with an empty message.
	/// </summary>
	public void onInfoTap()
	{
		string message = string.Empty;

		if(_event.Type == ServiceEventData.EventType.GuildWar)
		{
			switch((RewardTab)Tabs.SelectedIndex)
			{
				case RewardTab.Rewards: message = LocalizationUtil.LocalizeMessage("Earn the most points and the highest ranking with your guild to unlock the best rewards at the end of the event! Once your rankings turn white, it means you’re eligible for that reward tier, but make sure to keep your Guild placements as!", "Guild Reward Info Message"); break;
				case RewardTab.Milestones: message = LocalizationUtil.LocalizeMessage("Earn extra rewards along the way just for competing in the Rumble. For each tier you unlock, you’ll be rewarded with a new set of prizes.", "Guild Milestone Info Message"); break;
			}
		}
    else if(_event.Type == ServiceEventData.EventType.GuildSiege)
    {
      message = LocalizationUtil.LocalizeMessage("Earn the highest ranking with your guild to unlock the best rewards! Once your rankings turn white, it means you’re eligible for that reward tier if you win!", "Guild Siege Info Message");
    }
		else
		{
			switch((RewardTab)Tabs.SelectedIndex)
			{
				case RewardTab.Rewards: message = LocalizationUtil.LocalizeMessage("Earn special rewards depending on your Rank in this challenge. Make sure to keep fighting to keep your rank high!", "Challenge Reward Info Message"); break;
				case RewardTab.Milestones: message = LocalizationUtil.LocalizeMessage("Use your event currency to trade for great prizes and special packs!", "Challenge Prize Info Message"); break;
			}
		}

		Managers.Popup.Message(message, null, null, 0f);
	}
}
