/*
 * Shows one game event in a tabbed popup: an overview, player and guild rankings, a guild war log
 * and prizes, plus a rewards strip that rotates between milestone, battle loot and tier panels.
 * Init must run first. It works out rank and points for the event type, picks the current and next
 * reward tier and milestone, and sets up icons, tabs and buttons. Ranking and war log data are
 * fetched only when their tab first opens, and the loading objects double as not-yet-fetched
 * flags. Update runs the countdown, and the fight handlers check timing, hero and energy before
 * handing off to the challenge or guild war manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LanviMex.Utils;
using DorvaDex;
using static DorvaDex.AbstractManagers;
using TMPro;
using UnityEngine;

/// <summary>
/// Popup whose Init and OnAfterShow call the base versions first, then layer event-specific setup
/// on top.
/// </summary>
public class EventInfoPopup : Popup
{
    #region Inspector
    /// <summary>
    /// Main tab group; OnTabChange maps its SelectedIndex 0 to 4 onto overview, rankings, guild
    /// rankings, war log and prizes.
    /// </summary>
    public tk2dUIToggleButtonGroup Tabs;
    public tk2dUIToggleButton RankingsTab;
    public tk2dUIToggleButton GuildTab;
    public tk2dUIToggleButton WarLogTab;

    public GameObject OverviewPanel;
    public TextMeshPro TitleText;
    public TextMeshPro DescriptionText;

    public GameObject SeeAllRewardsButton;
    /// <summary>
    /// Indexed in parallel with RewardsTabs.ToggleBtns: OnRewardsTabChange shows only the panel
    /// whose index equals the selected rewards tab.
    /// </summary>
    public GameObject[] RewardsPanels;
    /// <summary>
    /// Button 0 is the milestone tab, 1 the challenge battle loot tab and 2 the tier tab; Init and
    /// OnShowAllRewards rely on this order.
    /// </summary>
    public tk2dUIToggleButtonGroup RewardsTabs;
    public tk2dUILayoutContainerSizer RewardTabsContainer;
    //battle tab
    public ChallengeRewardDisplay BattleRewards;
    //tier tab
    public tk2dUIScrollableArea TierRewardsScroller;
    public tk2dUILayoutContainerSizer TierRewardsContainer;
    //milestone tab
    public tk2dUIScrollableArea MilestoneRewardsScroller;
    public tk2dUILayoutContainerSizer MilestoneRewardsContainer;

    public GameObject RankRequirement;
    public TextMeshPro RankRequirementText;
    public AssetPrefab RankRequirementIcon;
    public tk2dSprite RankRequirementBadge;
    public GameObject RankRequirementBadgeFrame;
    public GameObject PointsRequirement;
    public tk2dUIProgressBar PointsRequirementProgress;
    public AssetPrefab PointsRequirementIcon;

    public TextMeshPro NextRewardTitleText;
    public TextMeshPro TimeRemainingText;

    public AssetPrefab ImageAsset;
    public EventPointsDisplay PointsDisplay;
    public EventRankDisplay RankDisplay;
    public AssetPrefab[] EnergyIconAssets;
    public TextMeshPro[] EnergyCostTexts;

    public GameObject BGEffect;
    public GameObject GuildWarInfoButton;
    public TextMeshPro HighScoreText;
    public TextMeshPro CurrentScoreText;

    public GameObject FightButton;
    public GameObject CloseButton;

    public GameObject RankingsPanel;
    /// <summary>
    /// Active means rankings have not been received yet; showRankings requests data only while it
    /// is active, and OnRankingsUpdated turns it off.
    /// </summary>
    public GameObject RankingsLoading;
    public tk2dUIScrollableArea RankingsScroller;
    public tk2dUILayoutContainerSizer RankingsContainer;
    public LeaderboardEntryView PlayerEntry;
    public LeaderboardEntryView PlayerGuildEntry;
    public TextMeshPro RankingsEmptyText;
    public TextMeshPro RankingsMessageText;

    public GameObject GuildPanel;
    /// <summary>
    /// Same fetch-once flag as RankingsLoading, for the guild rankings tab.
    /// </summary>
    public GameObject GuildLoading;
    public tk2dUIScrollableArea GuildRankingsScroller;
    public tk2dUILayoutContainerSizer GuildRankingsContainer;

    public GameObject WarLogPanel;
    /// <summary>
    /// Same fetch-once flag as RankingsLoading, for the war log tab.
    /// </summary>
    public GameObject WarLogLoading;
    public tk2dUIScrollableArea WarLogScroller;
    public tk2dUILayoutContainerSizer WarLogContainer;
    public TextMeshPro WarLogEmptyText;

    public GameObject PrizePanel;
    public tk2dUIScrollableArea PrizeScroller;
    public tk2dUILayoutContainerSizer PrizeContainer;
    public ChallengeCurrencyBar CurrencyBar;
    public TextMeshPro NoPrizeMessage;

    public GameObject LeaderboardEntryPrefab;
    public GameObject LeaderboardGuildEntryPrefab;
    public GameObject WarLogGuildEntryPrefab;
    public GameObject EventRewardTiersPopupPrefab;
    public EventRewardTiersPopup RewardsPopup { get; private set; }
    public GameObject RewardPrefab;
    public GameObject MaxFusionPreviewPopupPrefab;
    #endregion

    /// <summary>
    /// Seconds left on the countdown, measured to EndTime, or to ClaimEndTime for guild sieges;
    /// Update counts it down each frame.
    /// </summary>
    private float _eventTimeLeft;
    private ServiceEventData _event;
    private bool _isChallenge = false;
    private bool _isGuildWar = false;
    private bool _hasTierRewards = false;
    private bool _hasMilestoneRewards = false;
    /// <summary>
    /// Rank used for reward checks; 0 is treated as unranked, so it fails every reward with a
    /// nonzero MinRank.
    /// </summary>
    private int _rank;
    private int _points;
    /// <summary>
    /// Tier the player currently meets, or null if none; set by the ascending tier scan in Init.
    /// </summary>
    private ServiceEventRewardData _currentTier;
    /// <summary>
    /// Tier shown in the tier panel: the last tier that failed before the first passing one, or the
    /// current tier if the first tier scanned already passes.
    /// </summary>
    private ServiceEventRewardData _nextTier;
    /// <summary>
    /// Milestone currently met, or null; set by the descending milestone scan in Init.
    /// </summary>
    private ServiceEventRewardData _currentMilestone;
    private ServiceEventRewardData _nextMilestone;
    /// <summary>
    /// Number of visible rewards tabs; OnAfterShow starts the auto-rotation only when this is above
    /// one.
    /// </summary>
    private int _numRewardsTabs = 0;
    /// <summary>
    /// Blocks OnRewardsTabChange until Init has finished setting tab visibility and the default
    /// selection.
    /// </summary>
    private bool _rewardsTabsInitialized = false;
    /// <summary>
    /// When set, OnFight calls only this callback and skips the built-in challenge and guild war
    /// start logic.
    /// </summary>
    private Action _onFight;

    private void Awake()
    {
        // RefreshData swaps in the latest event data whenever events are updated; the matching
        // removal in OnDestroy stops the messenger from calling into a destroyed popup.
        Messenger.AddListener("EVENTS_UPDATED", RefreshData);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("EVENTS_UPDATED", RefreshData);
    }

    /// <summary>
    /// Fills every field and widget from eventData and returns this so callers can chain Show.
    /// Re-entering Init resets the rewards-tab flag first, so OnRewardsTabChange stays inert until
    /// visibility is rebuilt.
    /// </summary>
    public EventInfoPopup Init(ServiceEventData eventData)
    {
        base.Init();
        _rewardsTabsInitialized = false;

        _event = eventData;
        // Time left is fixed at Init; Start recomputes it from the current game time before the
        // first frame.
        _eventTimeLeft = _event.EndTime - GameTime.seconds;
        _hasTierRewards = _event.EventRewards.Count > 0;
        _hasMilestoneRewards = _event.MilestoneRewards.Count > 0;

        // Rank and points come from different sources per event type: guild rank with personal
        // points for guild wars, the siege manager for sieges, and the event itself otherwise.
        if (_event.Type == (int)ServiceEventData.EventType.GuildWar)
        {
            _rank = _event.GuildWarData.GuildRank;
            _points = _event.GuildWarData.PersonalPoints;
        }
        else if (_event.Type == (int)ServiceEventData.EventType.GuildSiege)
        {
            _rank = Managers.GuildSiege.GetSiegeRank();
            _points = Managers.GuildSiege.SiegeStatus.Points;
            // Sieges count down to the claim deadline rather than to EndTime.
            _eventTimeLeft = _event.ClaimEndTime - GameTime.seconds;
        }
        else
        {
            _rank = _event.Rank;
            _points = _event.Points;
        }

        // Scans tiers from lowest Tier value upward and stops at the first one the player meets.
        // Each failing tier overwrites _nextTier, so it ends as the tier just before the first
        // passing one. Example: tiers 1, 2 and 3 where only 2 and 3 are met gives next tier 1 and
        // current tier 2. If none are met, next is tier 3 and current stays null.
        foreach (ServiceEventRewardData rewardTier in _event.EventRewards.OrderBy(x => x.Tier))
        {
            // MinRank 0 means no rank requirement; otherwise a lower rank number is better.
            // Example: rank 5 passes MinRank 10, but rank 12 or unranked 0 fails.
            bool rankOk = rewardTier.MinRank == 0 || (_rank > 0 && _rank <= rewardTier.MinRank);
            bool pointsOk = _points >= rewardTier.MinPoints;
            bool ok = rankOk && pointsOk;

            if (!ok)
            {
                _nextTier = rewardTier;
            }

            if (ok)
            {
                _currentTier = rewardTier;
                break;
            }
        }

        // Happens when the very first tier scanned passes, or when there are no tiers; next then
        // mirrors current, which may itself be null.
        if (_nextTier == null)
        {
            _nextTier = _currentTier;
        }
        // For sieges the panel always shows the tier already earned, whenever one exists.
        if (_event.Type == (int)ServiceEventData.EventType.GuildSiege && _currentTier != null)
        {
            _nextTier = _currentTier;
        }

        // Milestones are scanned from highest Tier down, so the first pass is the best milestone
        // reached, and _nextMilestone ends as the one directly above it. Example: milestones 3, 2
        // and 1 with only 1 met gives next 2 and current 1.
        foreach (ServiceEventRewardData rewardTier in _event.MilestoneRewards.OrderByDescending(x => x.Tier))
        {
            bool rankOk = rewardTier.MinRank == 0 || (_rank > 0 && _rank <= rewardTier.MinRank);
            bool pointsOk = _points >= rewardTier.MinPoints;
            bool ok = rankOk && pointsOk;

            if (!ok)
            {
                _nextMilestone = rewardTier;
            }

            if (ok)
            {
                _currentMilestone = rewardTier;
                break;
            }
        }

        // No milestone failed before the first pass, so the top milestone is already reached, or
        // there are none; next then equals current.
        if (_nextMilestone == null)
        {
            _nextMilestone = _currentMilestone;
        }

        ImageAsset.LoadAsset(_event.ImagePrefab, "Prefabs/", "Prefabs/LoadWheel");
        TitleText.text = _event.Name;
        DescriptionText.text = _event.Desc;
        PointsDisplay.initialize(_event);
        // The points widget is hidden for sieges; showOverview and showRankings hide it again
        // after hideAllPanels turns it back on.
        PointsDisplay.gameObject.SetActive(_event.Type != (int)ServiceEventData.EventType.GuildSiege);
        RankDisplay.initialize(_event);
        _isChallenge = Managers.Events.IsChallengeEvent(_event.EventID);
        _isGuildWar = Managers.Events.IsGuildWarEvent(_event.EventID);
        // Challenge events drop the frame around the rank display.
        RankDisplay.transform.Find("Frame").gameObject.SetActive(!_isChallenge);

        // Every energy icon shows the same asset: the challenge's own, the guild war's own, or the
        // default PVP energy icon for all other events.
        Array.ForEach(EnergyIconAssets, x =>
        {
            if (_isChallenge)
            {
                x.LoadAsset(_event.ChallengeData.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
            else if (_isGuildWar)
            {
                x.LoadAsset(_event.GuildWarData.EnergyAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
            else
            {
                x.LoadAsset("PVPEnergyIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
            }
        });

        // Non-challenge events always display a cost of 1.
        int cost = 1;
        if (_isChallenge)
        {
            cost = _event.ChallengeData.BattleEnergyCost;
        }
        Array.ForEach(EnergyCostTexts, x =>
        {
            x.text = cost.ToString();
        });

        // Guild and war log tabs exist only for guild wars; the rankings tab follows the event's
        // HasRankings flag.
        RankingsTab.gameObject.SetActive(_event.HasRankings);
        GuildTab.gameObject.SetActive(_isGuildWar);
        WarLogTab.gameObject.SetActive(_isGuildWar);

        // Own-entry rows stay hidden and loading indicators are switched on, so each data tab
        // fetches afresh the first time it opens after this Init.
        PlayerGuildEntry.gameObject.SetActive(false);
        PlayerEntry.gameObject.SetActive(false);
        RankingsLoading.SetActive(true);
        RankingsMessageText.gameObject.SetActive(false);
        GuildLoading.SetActive(true);
        WarLogLoading.SetActive(true);
        FightButton.SetActive(true);
        CloseButton.SetActive(false);

        if (_isChallenge)
        {
            BattleRewards.initialize(_event);
        }

        if (_hasTierRewards)
        {
            // PopulateRewardsScroller reads rewardData.Cards with no null check, so it is called
            // only when the matching list is non-empty.
            PopulateRewardsScroller(_nextTier, TierRewardsScroller, TierRewardsContainer);
        }

        if (_hasMilestoneRewards)
        {
            PopulateRewardsScroller(_nextMilestone, MilestoneRewardsScroller, MilestoneRewardsContainer);
        }

        // Guild wars show the player's guild badge and frame in place of the rank icon. Sieges
        // swap the fight button for a close button and only set the badge sprite.
        if (_event.Type == (int)ServiceEventData.EventType.GuildWar)
        {
            RankRequirementBadge.gameObject.SetActive(true);
            RankRequirementBadge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
            RankRequirementBadgeFrame.SetActive(true);
            RankRequirementIcon.gameObject.SetActive(false);
        }
        else if (_event.Type == (int)ServiceEventData.EventType.GuildSiege)
        {
            FightButton.SetActive(false);
            CloseButton.SetActive(true);
            RankRequirementBadge.SetSprite(Managers.Guild.GetIcon(Managers.Guild.Guild.Icon).Name);
        }
        else
        {
            RankRequirementBadge.gameObject.SetActive(false);
            RankRequirementBadgeFrame.SetActive(false);
            RankRequirementIcon.gameObject.SetActive(true);
            // A missing RankAsset falls back to the built-in EventRankIcon; the points icon below
            // uses the same fallback pattern.
            if (_event.RankAsset != null)
            {
                RankRequirementIcon.LoadAsset(_event.RankAsset, "Prefabs/", "Prefabs/LoadWheel");
            }
            else
            {
                RankRequirementIcon.LoadAsset("EventRankIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
            }
        }

        if (_event.PointsAsset != null)
        {
            PointsRequirementIcon.LoadAsset(_event.PointsAsset, "Prefabs/", "Prefabs/LoadWheel");
        }
        else
        {
            PointsRequirementIcon.LoadAsset("EventPointsIcon", 0, "Prefabs/", "Prefabs/LoadWheel");
        }

        //set default rewards tabs
        RewardsTabs.ToggleBtns[0].gameObject.SetActive(_hasMilestoneRewards);
        RewardsTabs.ToggleBtns[1].gameObject.SetActive(_isChallenge);
        RewardsTabs.ToggleBtns[2].gameObject.SetActive(_hasTierRewards);

        // The first visible rewards tab becomes the default selection. If none is visible,
        // SelectedIndex is left as it was.
        for(int i = 0; i < RewardsTabs.ToggleBtns.Length; i++)
        {
            if(RewardsTabs.ToggleBtns[i].gameObject.activeSelf)
            {
                RewardsTabs.SelectedIndex = i;
                break;
            }
        }

        _rewardsTabsInitialized = true;
        // Called directly because Init has just released the initialization guard, so the title,
        // requirements and panels get drawn for the default tab.
        OnRewardsTabChange();

        //count tabs, hide tabs if only one, layout used tabs
        _numRewardsTabs = 0;
        foreach(tk2dUIToggleButton tab in RewardsTabs.ToggleBtns)
        {
            if(tab.gameObject.activeSelf)
            {
                _numRewardsTabs++;
            }
        }

        // With a single visible tab the whole tab bar is hidden, but its panel is still shown.
        RewardsTabs.gameObject.SetActive(_numRewardsTabs > 1);
        
        RewardTabsContainer.Refresh();
        Vector3 p = RewardTabsContainer.transform.localPosition;
        // Total width of the visible tabs, counting 0.4 per tab plus spacing between tabs; the
        // container is shifted left by half of it to center the row. Example: 3 tabs with spacing
        // 0.1 give 3 * 0.5 - 0.1 = 1.4, so x becomes -0.7.
        float x = _numRewardsTabs * (0.4f + RewardTabsContainer.spacing) - RewardTabsContainer.spacing;
        p.x = -x * 0.5f;
        RewardTabsContainer.transform.localPosition = p;

        if (_isChallenge)
        {
            ServiceCombatBattlegroundEffectData battlegroundEffect = _event.ChallengeData.BattlegroundEffect;
            if (battlegroundEffect != null)
            {
                BGEffect.gameObject.SetActive(true);
                // Sets the icon from the battleground effect, with placeholderSkillIcon as the
                // fallback name.
                ScreenUtil.SetSprite((tk2dBaseSprite)BGEffect.transform.Find("Icon").GetComponent<tk2dSprite>(), battlegroundEffect.Icon, "placeholderSkillIcon");
            }
            else
            {
                BGEffect.gameObject.SetActive(false);
            }

            ReloadRewards();
        }
        else
        {
            BGEffect.gameObject.SetActive(false);
        }

        // The info button appears only when there is a points description; ShowGuildWarInfo
        // displays that text.
        GuildWarInfoButton.SetActive(!String.IsNullOrEmpty(_event.PointsDesc));
        HighScoreText.gameObject.SetActive(false);
        CurrentScoreText.gameObject.SetActive(false);

        // Draws whichever main tab is selected, which also restores the widget visibility defaults
        // through hideAllPanels.
        OnTabChange();

        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        // Auto-rotation of the rewards tabs starts only after the popup is shown and only if there
        // is more than one tab to cycle through.
        if(_numRewardsTabs > 1)
        {
            StartCoroutine(ShowNextRewardsTab(3f));
        }
    }

    /// <summary>
    /// Waits delay seconds, selects the next visible rewards tab (wrapping around) and then
    /// restarts itself. It keeps cycling until StopAutoToggleRewards stops every coroutine on this
    /// component.
    /// </summary>
    private IEnumerator ShowNextRewardsTab(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Starts searching just after the current tab, wrapping to 0 from the last button.
        // Example: with 3 buttons and tab 2 selected, the search starts at 0.
        int firstIndexToCheck = RewardsTabs.SelectedIndex == RewardsTabs.ToggleBtns.Length - 1? 0 : RewardsTabs.SelectedIndex + 1;

        int nextIndex = 0;
        bool nextIndexFound = false;
        for(int i = firstIndexToCheck; i < RewardsTabs.ToggleBtns.Length; i++)
        {
            if(RewardsTabs.ToggleBtns[i].gameObject.activeSelf)
            {
                nextIndex = i;
                nextIndexFound = true;
                break;
            }
        }

        // Second pass covers the buttons before the start point, giving a full circular search.
        // Example: with tabs 0 and 2 visible and 2 selected, the first pass starts at 0 and finds
        // 0; with 0 selected it skips hidden 1 and lands on 2.
        if(!nextIndexFound)
        {
            for(int i = 0; i < firstIndexToCheck; i++)
            {
                if(RewardsTabs.ToggleBtns[i].gameObject.activeSelf)
                {
                    nextIndex = i;
                    nextIndexFound = true;
                    break;
                }
            }
        }

        // If no visible tab is found at all, the chain of coroutines ends here.
        if(nextIndexFound)
        {
            RewardsTabs.SelectedIndex = nextIndex;
            StartCoroutine(ShowNextRewardsTab(delay));
        }
    }

    /// <summary>
    /// Runs once before the first frame. It refreshes the time left against the current game time
    /// and draws the countdown immediately, because Update only redraws on whole-second crossings.
    /// </summary>
    private void Start()
    {
        if (_event != null)
        {
            _eventTimeLeft = _event.EndTime - GameTime.seconds;
            if (_event.Type == (int)ServiceEventData.EventType.GuildSiege)
            {
                _eventTimeLeft = _event.ClaimEndTime - GameTime.seconds;
            }
            showTimeRemaining();
        }
    }

    private void Update()
    {
        // Countdown is finished or was never set, so nothing more is drawn.
        if (_eventTimeLeft <= 0)
        {
            return;
        }
        _eventTimeLeft -= Time.deltaTime;
        // Predicts whether the next frame, at this frame's delta time, crosses a whole second, and
        // redraws only then. Example: 10.02 left with delta 0.03 gives floor 9 < floor 10, so the
        // text is redrawn.
        if (Mathf.Floor(_eventTimeLeft - Time.deltaTime) < Mathf.Floor(_eventTimeLeft))
        {
            showTimeRemaining();
        }
    }

    #region tabs
    public void OnTabChange()
    {
        switch (Tabs.SelectedIndex)
        {
            case 0:
                showOverview();
                break;
            case 1:
                showRankings();
                break;
            case 2:
                showGuildRankings();
                break;
            case 3:
                showWarLog();
                break;
            case 4:
                showPrizes();
                break;
        }
    }

    /// <summary>
    /// Redraws the rewards header for the selected rewards tab. Tabs 0 and 2 set a milestone or
    /// tier title and lay out up to two requirement badges from one chosen reward; tab 1 shows
    /// battle loot without requirements. The matching rewards panel is shown last.
    /// </summary>
    public void OnRewardsTabChange()
    {
        if(!_rewardsTabsInitialized)
        {
            return;
        }

        switch(RewardsTabs.SelectedIndex)
        {
            case 0:
            case 2:
                //milestone or tier tab
                string title = "";

                if(RewardsTabs.SelectedIndex == 0)
                {
                    // Next and current are the same object when the top milestone is reached or
                    // none exist, so the title reads as current rather than next.
                    if (_nextMilestone == _currentMilestone)
                    {
                        title = LocalizationUtil.LocalizeUI("Current Milestone");
                    }
                    else
                    {
                        title = LocalizationUtil.LocalizeUI("Next Milestone");
                    }
                }
                else if (_event.Type == (int)ServiceEventData.EventType.GuildSiege)
                {
                    title = LocalizationUtil.LocalizeUI($"Siege Victory Rewards");
                }
                else
                {
                    if (_nextTier == _currentTier)
                    {
                        title = LocalizationUtil.LocalizeUI("Current Tier Rewards");
                    }
                    else
                    {
                        title = LocalizationUtil.LocalizeUI("Next Tier Rewards");
                    }
                }

                NextRewardTitleText.text = title;

                int numReqs = 0;

                ServiceEventRewardData rewardForReqs = null;

                if (RewardsTabs.SelectedIndex == 0)
                {
                    rewardForReqs = _nextMilestone;
                }
                if (RewardsTabs.SelectedIndex == 2)
                {
                    rewardForReqs = _nextTier;
                }
                // Sieges override the choice with the tier already earned, matching how Init
                // forces _nextTier for sieges.
                if (_event.Type == (int)ServiceEventData.EventType.GuildSiege)
                {
                    rewardForReqs = _currentTier;
                }

                if (rewardForReqs != null && rewardForReqs.MinRank > 0)
                {
                    RankRequirement.SetActive(true);
                    string rankText = "#" + rewardForReqs.MinRank.ToString();
                    // A MaxRank above 0 and below MinRank turns the label into a range. Example:
                    // MaxRank 4 and MinRank 10 give "#4-10"; otherwise it reads "#10".
                    if (rewardForReqs.MaxRank > 0 && rewardForReqs.MaxRank < rewardForReqs.MinRank)
                    {
                        rankText = String.Format("#{0}-{1}", rewardForReqs.MaxRank, rewardForReqs.MinRank);
                    }
                    RankRequirementText.text = rankText;
                    numReqs++;
                }
                else
                {
                    RankRequirement.SetActive(false);
                }

                if (rewardForReqs != null && rewardForReqs.MinPoints > 0)
                {
                    PointsRequirement.SetActive(true);
                    // The bar runs from 0 to the reward's MinPoints, filled with the player's
                    // points.
                    PointsRequirementProgress.MaxValue = rewardForReqs.MinPoints;
                    PointsRequirementProgress.Value = _points;
                    numReqs++;
                }
                else
                {
                    PointsRequirement.SetActive(false);
                }

                // Two requirements sit side by side at -1.9 and 0.4; with only one, both badges
                // are placed at -0.7, so whichever is visible ends up centered.
                RankRequirement.transform.localPosition = new Vector3(numReqs > 1 ? -1.9f : -0.7f, RankRequirement.transform.localPosition.y, RankRequirement.transform.localPosition.z);
                PointsRequirement.transform.localPosition = new Vector3(numReqs > 1 ? 0.4f : -0.7f, PointsRequirement.transform.localPosition.y, PointsRequirement.transform.localPosition.z);

                break;
            case 1:
                //challenge tab
                NextRewardTitleText.text = LocalizationUtil.LocalizeUI($"Battle Loot");
                RankRequirement.SetActive(false);
                PointsRequirement.SetActive(false);
                break;
        }

        for (int i = 0; i < RewardsPanels.Length; i++)
        {
            RewardsPanels[i].SetActive(RewardsTabs.SelectedIndex == i);
        }
    }

    /// <summary>
    /// Stops every coroutine running on this component, not only the rewards rotation.
    /// </summary>
    public void StopAutoToggleRewards()
    {
        StopAllCoroutines();
    }

    #endregion
    #region overview panel
    private void showTimeRemaining()
    {
        // Permanent events and a popup without an event get no countdown text.
        if (_event == null || _event.Permanent)
        {
            return;
        }

        // Seconds are rounded to the nearest whole number, and "Ended" is passed as the text for
        // when time has run out.
        ScreenUtil.ShowCountdown
        (
            TimeRemainingText,
            Mathf.RoundToInt(_eventTimeLeft),
            LocalizationUtil.LocalizeUI("Ended"),
            String.Empty,
            true,
            true
        );
    }
    #endregion

    #region individual tabs
    /// <summary>
    /// Each show method calls hideAllPanels first, which resets the displays to visible, and then
    /// applies its own exceptions.
    /// </summary>
    private void showOverview()
    {
        hideAllPanels();
        OverviewPanel.SetActive(true);

        if (_event != null && Managers.Events.IsChallengeEvent(_event.EventID))
        {
            CurrentScoreText.gameObject.SetActive(true);
        }

        if (_event != null && _event.Type == (int)ServiceEventData.EventType.GuildSiege)
        {
            // Repeated here because hideAllPanels has just made the points display visible again.
            PointsDisplay.gameObject.SetActive(false);
        }
    }

    private void showRankings()
    {
        hideAllPanels();
        RankingsPanel.SetActive(true);

        // Challenge rankings swap the rank and points displays for the high score text.
        if (Managers.Events.IsChallengeEvent(_event.EventID))
        {
            RankDisplay.gameObject.SetActive(false);
            PointsDisplay.gameObject.SetActive(false);
            HighScoreText.gameObject.SetActive(true);
        }

        if (_event.Type == (int)ServiceEventData.EventType.GuildSiege)
        {
            PointsDisplay.gameObject.SetActive(false);
        }

        // Requests data only until the first successful response turns RankingsLoading off. A
        // failed response leaves it on, so reopening the tab asks again.
        if (RankingsLoading.activeSelf)
        {
            if (_event.Type == (int)ServiceEventData.EventType.GuildSiege)
            {
                // Sieges pull global guild siege rankings; all other events pull rankings for this
                // event ID.
                Managers.GuildSiege.GetGlobalGuildSiegeRankings(OnRankingsUpdated);
            }
            else
            {
                Managers.Events.GetEventRankings(_event.EventID, OnRankingsUpdated);
            }
        }
    }

    private void showGuildRankings()
    {
        hideAllPanels();
        GuildPanel.SetActive(true);

        if (GuildLoading.activeSelf)
        {
            // Same fetch-once pattern as rankings, driven by GuildLoading.
            Managers.GuildWar.GetGuildEventRankings(OnGuildRankingsUpdated);
        }
    }

    private void showWarLog()
    {
        hideAllPanels();
        WarLogPanel.SetActive(true);

        if (WarLogLoading.activeSelf)
        {
            // Same fetch-once pattern, driven by WarLogLoading.
            Managers.GuildWar.GetGuildWarHistory(OnWarLogUpdated);
        }
    }

    private void showPrizes()
    {
        hideAllPanels();
        PrizePanel.SetActive(true);
    }

    /// <summary>
    /// Hides the overview, rankings, guild and war log panels and restores the shared displays to
    /// their default visibility.
    /// </summary>
    private void hideAllPanels()
    {
        OverviewPanel.SetActive(false);
        RankingsPanel.SetActive(false);
        GuildPanel.SetActive(false);
        WarLogPanel.SetActive(false);

        RankDisplay.gameObject.SetActive(true);
        PointsDisplay.gameObject.SetActive(true);
        CurrentScoreText.gameObject.SetActive(false);
        HighScoreText.gameObject.SetActive(false);
    }
    #endregion

    #region rewards
    private void ReloadRewards()
    {
    }
    #endregion

    #region callbacks
    /// <summary>
    /// Fills the rankings list after a fetch. Failed responses return before the loading flag is
    /// cleared, so the next visit to the tab fetches again.
    /// </summary>
    private void OnRankingsUpdated(GetRankingsResponse response)
    {
        if (!response.Response.Result)
        {
            return;
        }
        // Unity's equality treats a destroyed component as null, so these checks catch a popup
        // closed while the request was pending.
        if (this == null)
        {
            return; //popup was closed
        }
        if (gameObject == null)
        {
            return; //popup destroyed
        }

        RankingsLoading.SetActive(false);

        RankingsEmptyText.gameObject.SetActive(response.Rankings.Count == 0);

        // A non-empty server note replaces the default text; either way any {x} is replaced by the
        // configured guild update interval in minutes.
        string rankMessage = response.Note != string.Empty ? response.Note : LocalizationUtil.LocalizeMessage("Rankings update every {x} minutes.", "Rankings Update Frequency Message");
        rankMessage = rankMessage.Replace("{x}", Managers.Player.ConfigData.GuildUpdateMinutes.ToString());
        RankingsMessageText.gameObject.SetActive(true);
        RankingsMessageText.text = rankMessage;

        // Guild wars and sieges list guilds, so the own-entry row and the highlight are matched by
        // guild ID instead of user ID.
        bool isGuildRanking = _isGuildWar || _event.Type == (int)ServiceEventData.EventType.GuildSiege;

        if (isGuildRanking)
        {
            PlayerGuildEntry.gameObject.SetActive(true);
            PlayerGuildEntry.initializeForPlayerGuild(_isGuildWar);
        }
        else
        {
            PlayerEntry.gameObject.SetActive(true);
            PlayerEntry.initializeForPlayer(_event);
        }

        // Old rows are cleared first, so a repeated response does not duplicate entries.
        RankingsContainer.Clear();
        
        foreach(ServiceRankLeaderboardData data in response.Rankings)
        {
            GameObject prefab = isGuildRanking ? LeaderboardGuildEntryPrefab : LeaderboardEntryPrefab;
            LeaderboardEntryView view = ((GameObject)Instantiate(prefab)).GetComponent<LeaderboardEntryView>();
            view.initialize(data, _event, false, _event.Type == (int)ServiceEventData.EventType.GuildSiege);
            if (isGuildRanking)
            {
                view.IsPlayer = Managers.Guild.Guild.GuildID == data.GuildID;
            }
            else
            {
                view.IsPlayer = Managers.Player.UserID == data.UserId;
            }
            RankingsContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            view.transform.SetParent(RankingsContainer.transform, false);
        }

        // Scroll length comes from the vertical size of the filled container.
        RankingsScroller.ContentLength = RankingsContainer.GetInnerSize().y;
    }

    private void AutoScrollToPlayer()
    {
    }

    /// <summary>
    /// Fills the guild rankings tab with one entry per row, highlighting the row whose user ID
    /// matches the player's.
    /// </summary>
    private void OnGuildRankingsUpdated(GetRankingsResponse response)
    {
        if (!response.Response.Result)
        {
            return;
        }
        if (this == null)
        {
            return; //popup was closed
        }
        if (gameObject == null)
        {
            return; //popup destroyed
        }

        GuildLoading.SetActive(false);
        GuildRankingsContainer.Clear();
        foreach (ServiceRankLeaderboardData data in response.Rankings)
        {
            LeaderboardEntryView view = ((GameObject)Instantiate(LeaderboardEntryPrefab)).GetComponent<LeaderboardEntryView>();
            view.initialize(data, _event, false, false);
            view.IsPlayer = Managers.Player.UserID == data.UserId;            
            GuildRankingsContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
            view.transform.SetParent(GuildRankingsContainer.transform, false);
        }

        GuildRankingsScroller.ContentLength = GuildRankingsContainer.GetInnerSize().y;
    }

    /// <summary>
    /// Fills the war log tab; rows with rank 0 are skipped, while the empty text reflects the raw
    /// response count.
    /// </summary>
    private void OnWarLogUpdated(GetRankingsResponse response)
    {
        if (!response.Response.Result)
        {
            return;
        }

        if (this == null)
        {
            return; //popup was closed
        }

        if (gameObject == null)
        {
            return; //popup destroyed
        }

        WarLogLoading.SetActive(false);

        WarLogEmptyText.gameObject.SetActive(response.Rankings.Count == 0);

        WarLogContainer.Clear();

        //war log entries
        foreach (ServiceRankLeaderboardData data in response.Rankings)
        {
            if (data.Rank == 0)
            {
                continue;
            }
            LeaderboardEntryView view = ((GameObject)Instantiate(WarLogGuildEntryPrefab)).GetComponent<LeaderboardEntryView>();
            view.initialize(data, _event, false, false);
            // Unlike the other lists, the view is parented before its layout is added.
            view.transform.SetParent(WarLogContainer.transform, false);

            WarLogContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
        }

        WarLogScroller.ContentLength = WarLogContainer.GetInnerSize().y;
    }
    #endregion

    /// <summary>
    /// Opens the full rewards popup on the section matching the current rewards tab: milestone 0
    /// maps to 1, tier 2 maps to 0 and battle loot 1 maps to 2.
    /// </summary>
    private void OnShowAllRewards()
    {
        int tab = RewardsTabs.SelectedIndex == 0 ? 1 : RewardsTabs.SelectedIndex == 2 ? 0 : 2;

        RewardsPopup = Managers.Popup.Load<EventRewardTiersPopup>(EventRewardTiersPopupPrefab);

        // Touch on this popup is turned back on when the rewards popup hides.
        RewardsPopup.setOnHide((a) =>
        {
            IsTouchEnabled = true;
        });

        RewardsPopup.Init(_event, tab).Show();
    }

    public void SetOnFight(Action callback)
    {
        _onFight = callback;
    }

    #region Fight Buttons
    /// <summary>
    /// A callback from SetOnFight takes priority; otherwise challenge and guild war starts are
    /// chosen by the flags computed in Init.
    /// </summary>
    private void OnFight()
    {

        if (_onFight != null)
        {
            _onFight();
            return;
        }

        if (_isChallenge)
        {
            OnFightChallenge();
        }

        if (_isGuildWar)
        {
            OnFightGuildWar();
        }
    }

    private void OnFightChallenge()
    {
        //cannot start before start date
        if (_event.StartTime > GameTime.seconds)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Challenge starts soon!"));
            return;
        }

        //cannot start so long as it is over
        if (_event.EndTime < GameTime.seconds)
        {
            Managers.Popup.Message(LocalizationUtil.LocalizeMessage("Challenge has ended."));
            return;
        }

        // A requirement of 0 means none. Both are checked against the current deck commander: one
        // by card ID, the other by the base card's type.
        bool heroReqMet = _event.HeroRequirement == 0;
        bool heroReqNotMet = _event.HeroRequirement != 0 && _event.HeroRequirement != Managers.Deck.CurrentDeckCommander.CardID;

        bool heroIPReqMet = _event.HeroIPRequirement == 0;
        bool heroIPReqNotMet = _event.HeroIPRequirement != 0 && _event.HeroIPRequirement != Managers.Deck.CurrentDeckCommander.BaseCard.Type;

        // Equivalent to either requirement being set and unmet. When both fail, the specific hero
        // requirement takes priority in the message.
        if ((heroReqNotMet && heroIPReqMet) || (heroIPReqNotMet && heroReqMet) || (heroReqNotMet && heroIPReqNotMet))
        {
            string message = String.Empty;
            int requiredId = 0;
            bool requiredIsUnitType = false;

            if (heroReqNotMet)
            {
                message = LocalizationUtil.LocalizeMessage("You must set your hero to {x} for this challenge!", "Hero Req Message");
                message = message.Replace("{x}", Managers.Card.GetCardByID(_event.HeroRequirement).Name);
                requiredId = _event.HeroRequirement;
                requiredIsUnitType = false;
            }
            else
            {
                message = LocalizationUtil.LocalizeMessage("You must use a {x} hero for this challenge!", "Hero IP Req Message");
                message = message.Replace("{x}", Managers.Card.GetUnitTypeByID(_event.HeroIPRequirement).Name);
                requiredId = _event.HeroIPRequirement;
                requiredIsUnitType = true;
            }

            // The requirement popup gets the required ID and whether it is a unit type, so it can
            // point the player at the right choice.
            Managers.Popup.Load<EventRequirementPopup>().Init(message, requiredId, requiredIsUnitType).Show();

            return;
        }

        //not enough energy
        if (_event.ChallengeData.Energy < _event.ChallengeData.BattleEnergyCost)
        {
            int cost = _event.ChallengeData.EnergyRefillCost;
            string energyName = _event.ChallengeData.EnergyName;

            //potion can be purchased, so show recharge
            if (cost > 0)
            {
                Managers.Popup.Load<RechargePopup>().Init(cost, energyName, delegate {
                    Managers.Store.RechargeChallengeEnergy(_event.ChallengeData.ChallengeID);
                }).Show();
                return;
            }

            //cannot recharge(the potion in this case), need to wait
            else
            {
                string message = LocalizationUtil.LocalizeMessage("Wait for {x} to refill!", "Challenge Wait Message");
                message = message.Replace("{x}", energyName);
                Managers.Popup.Message(message);
                return;
            }
        }

        //needs to show intro message?
        if (!Managers.Challenge.HasDisplayedDialog(_event.ChallengeData.ChallengeID))
        {
            // The dialog is marked as shown before it opens, so it appears only once per
            // challenge, and the challenge starts when it hides.
            if (_event.ChallengeData.Speech != null)
            {
                Managers.Challenge.SetDisplayedDialog(_event.ChallengeData.ChallengeID);

                CharacterSpeechPopup popup = Managers.Popup.Load<CharacterSpeechPopup>().Init(_event.ChallengeData.Speech.Lines, false);
                popup.setOnHide((p) =>
                {
                    StartChallenge();
                });
                popup.Show();
            }
            else
            {
                StartChallenge();
            }
        }

        //skip intro message, start right away
        else
        {
            StartChallenge();
        }
    }

    /// <summary>
    /// Sends the start request behind a loading popup and moves to the combat screen on success.
    /// </summary>
    private void StartChallenge()
    {
        // Touch is locked both here and screen-wide while the request is pending. On failure both
        // locks are lifted.
        IsTouchEnabled = false;
        Managers.Screen.TouchEnabled = false;
        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
        Managers.Challenge.StartChallenge(_event.ChallengeData.ChallengeID, res =>
        {
            loading.Hide();

            if (res.Response.Result)
            {
                Managers.Screen.NavigateTo(TScreen.Combat);
            }
            else
            {
                Managers.Screen.TouchEnabled = true;
                IsTouchEnabled = true;
            }
        });
    }

    private void OnFightGuildWar()
    {
        ServiceGuildWarData data = _event.GuildWarData;
        // Without guild war data or with no energy, the tap does nothing and shows no message.
        if (data == null || data.Energy == 0)
        {
            return;
        }

        // Only this popup's touch is locked here, not the whole screen as in StartChallenge; a
        // failed response unlocks it again.
        IsTouchEnabled = false;
        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Loading...", "Loading..."));
        Managers.GuildWar.FightGuildWar(res =>
        {
            loading.Hide();

            if (res.Response.Result)
            {
                Managers.Screen.NavigateTo(TScreen.Combat);
            }
            else
            {
                IsTouchEnabled = true;
            }
        });
    }
    #endregion

    /// <summary>
    /// Rebuilds a horizontal reward strip for one reward: cards, then packs, leader XP, coins,
    /// gems, salvage and items. Each entry's tap handler captures its own reward, because the
    /// variable is declared inside the loop body. rewardData must be non-null.
    /// </summary>
    private void PopulateRewardsScroller(ServiceEventRewardData rewardData, tk2dUIScrollableArea scroller, tk2dUILayoutContainerSizer container)
    {
        container.Clear();

        for (int i = 0; i < rewardData.Cards.Count; i++)
        {
            EventReward reward = ((GameObject)Instantiate(RewardPrefab)).GetComponent<EventReward>();
            reward.init(rewardData, EventReward.RewardType.Card, i);
            container.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            //card click is different than other rewards
            reward.SetOnTap((data) => {
                // Card taps open a fusion preview built from the card shown inside the reward,
                // using its ID and level.
                CardViewFull card = reward.RewardContainer.GetComponentInChildren<CardViewFull>();
                ServiceCardData cardData = new ServiceCardData((int)card.cardID, (int)card.level);
                MaxFusionPreviewPopup p = Managers.Popup.Load<MaxFusionPreviewPopup>(MaxFusionPreviewPopupPrefab);
                p.Init(cardData, card).Show();
            });
        }

        for (int i = 0; i < rewardData.Packs.Count; i++)
        {
            EventReward reward = ((GameObject)Instantiate(RewardPrefab)).GetComponent<EventReward>();
            reward.init(rewardData, EventReward.RewardType.Pack, i);
            container.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            reward.SetOnTap((data) => {
                Managers.Popup.Message(reward.Description);
            });
        }

        if (rewardData.LeaderXP > 0)
        {
            EventReward reward = ((GameObject)Instantiate(RewardPrefab)).GetComponent<EventReward>();
            reward.init(rewardData, EventReward.RewardType.LeaderToken, 0);
            container.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            reward.SetOnTap((data) => {
                Managers.Popup.Message(reward.Description);
            });
        }

        if (rewardData.SoftCurrency > 0)
        {
            EventReward reward = ((GameObject)Instantiate(RewardPrefab)).GetComponent<EventReward>();
            reward.init(rewardData, EventReward.RewardType.Coins, 0);
            container.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            reward.SetOnTap((data) => {
                Managers.Popup.Message(reward.Description);
            });
        }

        if (rewardData.HardCurrency > 0)
        {
            EventReward reward = ((GameObject)Instantiate(RewardPrefab)).GetComponent<EventReward>();
            reward.init(rewardData, EventReward.RewardType.Gems, 0);
            container.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            reward.SetOnTap((data) => {
                Managers.Popup.Message(reward.Description);
            });
        }

        if (rewardData.SalvagePoints > 0)
        {
            EventReward reward = ((GameObject)Instantiate(RewardPrefab)).GetComponent<EventReward>();
            reward.init(rewardData, EventReward.RewardType.Salvage, 0);
            container.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            reward.SetOnTap((data) => {
                Managers.Popup.Message(reward.Description);
            });
        }

        for (int i = 0; i < rewardData.Items.Count; i++)
        {
            EventReward reward = ((GameObject)Instantiate(RewardPrefab)).GetComponent<EventReward>();
            reward.init(rewardData, EventReward.RewardType.Item, i);
            container.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());

            reward.SetOnTap((data) => {
                Managers.Popup.Message(reward.Description);
            });
        }

        // Strip length uses the container's horizontal size, and the content is scrolled back to
        // its start.
        scroller.ContentLength = container.GetInnerSize().x;
        Vector3 p = scroller.contentContainer.transform.localPosition;
        p.x = 0;
        scroller.contentContainer.transform.localPosition = p;
    }

    /// <summary>
    /// Replaces the stored event with the manager's latest copy, but only when the lookup result
    /// tests true. Nothing is redrawn here, so the visible widgets keep what Init drew.
    /// </summary>
    private void RefreshData()
    {
        if (_event == null)
        {
            return;
        }

        ServiceEventData data = Managers.Events.GetEvent(_event.EventID);
        if (data)
        {
            _event = data;
        }
    }

    private void ShowBGEffectInfo()
    {
        // Shows the battleground effect description only when the event has challenge data with an
        // effect.
        if (_event.ChallengeData != null && _event.ChallengeData.BattlegroundEffect != null)
        {
            Managers.Popup.Message(_event.ChallengeData.BattlegroundEffect.Description);
        }
    }

    private void ShowGuildWarInfo()
    {
        Managers.Popup.Message(_event.PointsDesc);
    }
}
