/*
 * Drives a popup with monthly and weekly login-reward tabs. Init fills the month names and
 * days-remaining counts from the current date and Managers.LoginBonus, stores which reward was
 * just claimed, and lays out the reward slots. OnAfterShow then shows the selected tab, which
 * plays that claim's animation once and clears it. Start and Update share one seconds countdown to
 * the daily reset and redraw both "Next Item" labels as it passes each whole second.
 */
using LanviMex.Utils;
using ArabicSupport;

using static DorvaDex.AbstractManagers;
using UnityEngine;
using TMPro;

public class DailyRewardsPopup : Popup
{
    public tk2dUIToggleButtonGroup Tabs;
    public tk2dUIToggleButton MonthlyTab;
    public tk2dUIToggleButton WeeklyTab;

    public GameObject MonthlyPanel;
    public TextMeshPro[] MonthTexts; 
    public TextMeshPro MonthlyDaysRemainingText;
    public TextMeshPro MonthlyNextItemTimeText;
    public DailyLoginReward[] MonthlyRewards; 
    public DailyLoginReward RestOfMonthReward;

    public GameObject WeeklyPanel;
    public TextMeshPro WeeklyDaysRemainingText;
    public TextMeshPro WeeklyNextItemTimeText;
    public DailyLoginReward[] WeeklyRewards;

    int _claimedMonthlyDailyReward;
    int _claimedWeeklyDailyReward;

    float _nextItemTimeLeft;

    
    /// <summary>
    /// Claimed values are 1-based slot numbers, and 0 means no animation. Returns this so the call
    /// can be chained.
    /// </summary>
    public DailyRewardsPopup Init(int claimedMonthlyDailyReward = 0, int claimedWeeklyDailyReward = 0)
    {
        base.Init();

        foreach(TextMeshPro text in MonthTexts)
        {
            text.text = FormatUtils.MonthName(System.DateTime.Now.Month);
        }

        // A 30-day month on day 28 gives 2. The last day of the month gives 0, which is shown with
        // the plural "Days Remaining".
        int daysRemainingInMonth = System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month) - System.DateTime.Now.Day;
        MonthlyDaysRemainingText.text = daysRemainingInMonth == 1 ? daysRemainingInMonth + " " + LocalizationUtil.LocalizeUI("Day Remaining") : daysRemainingInMonth + " " + LocalizationUtil.LocalizeUI("Days Remaining");

        // With no weekly bonus loaded, all 7 days are counted as remaining.
        int daysRemaining = Managers.LoginBonus.WeeklyLoginBonus == null ? 7 : 7 - Managers.LoginBonus.WeeklyLoginBonus.NumBonusesClaimed;
        WeeklyDaysRemainingText.text = daysRemaining == 1 ? daysRemaining + " " + LocalizationUtil.LocalizeUI("Day Remaining") : daysRemaining + " " + LocalizationUtil.LocalizeUI("Days Remaining");

        _claimedMonthlyDailyReward = claimedMonthlyDailyReward;
        _claimedWeeklyDailyReward = claimedWeeklyDailyReward;
        // The claimed fields must be set before populateRewards, because it passes them to each
        // slot's init.
        _nextItemTimeLeft = Managers.LoginBonus.DailyBonusResetTime - GameTime.seconds;

        populateRewards();

        return this;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        OnTabChange();
    }

    void Start()
    {
        // Recomputes the countdown from the reset time and draws it once, so the labels have text
        // before Update's first whole-second redraw.
        _nextItemTimeLeft = Managers.LoginBonus.DailyBonusResetTime - GameTime.seconds;

        showTimeRemaining();
    }
    
    void Update()
    {
        // When the countdown reaches zero, updates stop and the labels keep their last drawn
        // value.
        if(_nextItemTimeLeft <= 0)
            return;

        _nextItemTimeLeft -= Time.deltaTime;

        // Redraws when one more frame of the same length would cross a whole second. For example,
        // at 10.3 left with a delta of 0.5, floor(9.8) = 9 is less than 10, so the labels redraw.
        if(Mathf.Floor(_nextItemTimeLeft - Time.deltaTime) < Mathf.Floor(_nextItemTimeLeft))
        {
            showTimeRemaining();
        }
    }

    public void OnTabChange()
    {
        // Index 0 is the monthly tab and 1 is the weekly tab. Any other index leaves the panels
        // unchanged.
        switch(Tabs.SelectedIndex)
        {
            case 0:
                showMonthlyRewards();
                break;
            case 1:
                showWeeklyRewards();
                break;
        }
    }

    void showTimeRemaining()
    {
        ScreenUtil.ShowCountdown(MonthlyNextItemTimeText, Mathf.RoundToInt(_nextItemTimeLeft), string.Empty, LocalizationUtil.LocalizeUI("Next Item:"));
        ScreenUtil.ShowCountdown(WeeklyNextItemTimeText, Mathf.RoundToInt(_nextItemTimeLeft), string.Empty, LocalizationUtil.LocalizeUI("Next Item:"));
    }

    void showMonthlyRewards()
    {
        hideAllPanels();

        MonthlyPanel.SetActive(true);

        // A claim past the fixed slots animates the rest-of-month slot. With 6 slots, a claim of 7
        // or more uses RestOfMonthReward. Resetting to 0 keeps the animation from replaying when
        // the user switches back to this tab.
        if(_claimedMonthlyDailyReward > 0)
        {
            if(_claimedMonthlyDailyReward <= MonthlyRewards.Length)
            {
                StartCoroutine(MonthlyRewards[_claimedMonthlyDailyReward - 1].ShowClaimedAnimation());
            }
            else
            {
                StartCoroutine(RestOfMonthReward.ShowClaimedAnimation());
            }
            
            _claimedMonthlyDailyReward = 0;
        }
    }

    void showWeeklyRewards()
    {
        hideAllPanels();

        WeeklyPanel.SetActive(true);        

        // The weekly tab has no overflow slot. An out-of-range claim is ignored and stays stored.
        if(_claimedWeeklyDailyReward > 0 && _claimedWeeklyDailyReward <= WeeklyRewards.Length)
        {
            StartCoroutine(WeeklyRewards[_claimedWeeklyDailyReward - 1].ShowClaimedAnimation());
            
            _claimedWeeklyDailyReward = 0;
        }
    }

    void hideAllPanels()
    {
        MonthlyPanel.SetActive(false);
        WeeklyPanel.SetActive(false);
    }

    void populateRewards()
    {
        // Slots past the bonus count are hidden, and so is every slot when there is no monthly
        // bonus.
        for(int i = 0; i < MonthlyRewards.Length; ++i)
        {
            if(Managers.LoginBonus.MonthlyLoginBonus != null && i < Managers.LoginBonus.MonthlyLoginBonus.Bonuses.Count)
            {
                MonthlyRewards[i].gameObject.SetActive(true);
                MonthlyRewards[i].init(Managers.LoginBonus.MonthlyLoginBonus.Bonuses[i], _claimedMonthlyDailyReward);
            }
            else
            {
                MonthlyRewards[i].gameObject.SetActive(false);
            }
        }

        // Bonuses beyond the fixed slots share the single rest-of-month slot. It is shown with the
        // bonus at index MonthlyRewards.Length and is passed MonthlyRewards.Length + 1 instead of
        // the claimed value.
        if(Managers.LoginBonus.MonthlyLoginBonus != null && Managers.LoginBonus.MonthlyLoginBonus.Bonuses.Count > MonthlyRewards.Length)
        {
            RestOfMonthReward.gameObject.SetActive(true);
            RestOfMonthReward.init(Managers.LoginBonus.MonthlyLoginBonus.Bonuses[MonthlyRewards.Length], MonthlyRewards.Length + 1);
        }
        else
        {
            RestOfMonthReward.gameObject.SetActive(false);
        }

        for(int i = 0; i < WeeklyRewards.Length; ++i)
        {
            if(Managers.LoginBonus.WeeklyLoginBonus != null && i < Managers.LoginBonus.WeeklyLoginBonus.Bonuses.Count)
            {
                WeeklyRewards[i].gameObject.SetActive(true);
                WeeklyRewards[i].init(Managers.LoginBonus.WeeklyLoginBonus.Bonuses[i], _claimedWeeklyDailyReward);
            }
            else
            {
                WeeklyRewards[i].gameObject.SetActive(false);
            }
        }
    }
}
