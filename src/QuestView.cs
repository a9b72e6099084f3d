/*
 * Fills one quest card from achievement data and counts down daily quests. The `initialize`
 * overloads set the icon, lock, checkmark, dialog marker, title, description, progress bar and
 * new-quest marker, then place reward prefabs into the `Rewards` slots in a fixed order. `Start`
 * and `Update` share `questTimeRemaining` with `RefreshCountdownDisplay`, so the timer text
 * appears after `Start` and changes about once per second. `AnimateProgress` moves the bar from
 * the value `initialize` set to the current progress. `ShowInfo` hands the quest ID to the
 * callback given to `SetOnShowInfo`, unless a daily quest has run out of time.
 */
using UnityEngine;
using TMPro;
using System;
using LanviMex.Utils;
using System.Collections.Generic;
using LanviMex.Data;

public class QuestView : MonoBehaviour
{
    public int questID { get; private set; }
    public ServiceAchievementData model { get; private set; }

    public GameObject CardPrefab;
    public GameObject PackPrefab;
    public GameObject XPPrefab;
    public GameObject InkPrefab;
    public GameObject SoftCurrencyPrefab;
    public GameObject HardCurrencyPrefab;
    public GameObject ItemPrefab;
    public GameObject MythicFragmentPrefab;

    public tk2dSlicedSprite Frame;
    public tk2dSlicedSprite SubQuestIndicator;
    public tk2dSprite Icon;
    public GameObject Lock;
    public GameObject Checkmark;
    public GameObject HasDialog;
    public TextMeshPro TitleText;
    public GameObject TimerFrame;
    public TextMeshPro TimerText;
    public TextMeshPro DescriptionText;
    public tk2dUIProgressBar Progress;
    public GameObject NewQuestIcon;

    public GameObject[] Rewards;

    private CardViewFull cardReward;
    private Action<int> _OnShowInfo;
    private ServiceAchievementData _questData;
    /// <summary>
    /// Seconds left before the quest ends. It is set from the achievement manager by `initialize`
    /// and `Start`, and lowered each frame by `Update`.
    /// </summary>
    private float questTimeRemaining = 0f;

    public bool isNewQuest { get; private set; }

    void Start()
    {
        // expiration setup
        if (_questData != null)
        {
            // `initialize` sets the time left but never draws the timer, so when it runs before
            // `Start`, this is where the countdown text first appears.
            questTimeRemaining = Managers.Achievement.GetAchievementTimeLeft(_questData.AchievementID);
            RefreshCountdownDisplay();
        }
    }

    void Update()
    {
        if (questTimeRemaining > 0)
        {
            questTimeRemaining -= Time.deltaTime;
            // After the decrement, compares the whole-second part one frame ahead with the current
            // one. A redraw happens only when that part would drop, e.g. from 10.01 s to 9.99 s,
            // so the text does not rebuild every frame.
            if (Mathf.Floor(questTimeRemaining - Time.deltaTime) < Mathf.Floor(questTimeRemaining))
            {
                RefreshCountdownDisplay();
            }
        }

    }

    /// <summary>
    /// Refreshes the countdown UI display for the next refresh time (daily quests only)
    /// </summary>
    private void RefreshCountdownDisplay()
    {
        // The timer objects are optional on the prefab, and nothing can be drawn before quest data
        // exists.
        if (_questData == null || TimerFrame == null || TimerText == null)
            return;

        // The timer frame is shown only for daily quests and hidden for all others.
        TimerFrame.SetActive(_questData.IsDaily);
        if (_questData.IsDaily)
        {
            if (questTimeRemaining <= 0)
            {
                TimerText.color = Color.red;
                TimerText.text = LocalizationUtil.LocalizeUI("Expired");
            }
            else
            {
                TimeSpan time = TimeSpan.FromSeconds(questTimeRemaining);
                // Less than one whole second left, e.g. 0.4 s, formats as zero hours, minutes and
                // seconds, so "Expired" is shown instead of 00:00:00.
                if(time.Hours == 0 && time.Minutes == 0 && time.Seconds == 0)
                {
                    TimerText.text = LocalizationUtil.LocalizeUI("Expired");
                }
                else
                {
                    // Uses `TotalHours`, so more than a day still reads in hours. For example, 30
                    // hours shows as 30:00:00.
                    TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
                }

                // `Hours` is the hour part within a day, 0 to 23. So 1 h 30 m is red, 5 h is
                // yellow, 14 h is white, and 26 h (part 2) is yellow.
                if (time.Hours < 12)
                {
                    if (time.Hours < 2)
                    {
                        TimerText.color = Color.red;
                    }
                    else
                    {
                        TimerText.color = Color.yellow;
                    }
                }
                else
                {
                    TimerText.color = Color.white;
                }
            }
            
        }
    }

    public void initialize(int QuestID)
    {
        // Looks the achievement up by ID and shows its current progress rather than the earlier
        // value.
        initialize(Managers.Achievement.GetAchievement(QuestID));
    }

    public void initialize(ServiceAchievementData data, bool showPreviousProgress = false)
    {
        _questData = data;
        // Must run before `Start` reads `_questData`. It also restarts the countdown when a card
        // is set up again.
        questTimeRemaining = Managers.Achievement.GetAchievementTimeLeft(_questData.AchievementID);

        ScreenUtil.SetSprite(Icon, data.Icon, data.BundleID, "Icons");
        // Locked quests get a grey icon on top of the lock marker.
        Icon.color = (data.IsLocked) ? Color.gray : Color.white;

        if (Lock != null)
        {
            Lock.SetActive(data.IsLocked);
        }

        if (Checkmark != null)
        {
            // The checkmark appears only when progress exactly equals the maximum.
            Checkmark.SetActive(data.Progress == data.MaxProgress);
        }

        if (HasDialog != null)
        {
            // A dialog counts only if the quest has one and it has not yet been displayed. Both
            // the "start" and "end" dialogs are checked.
            bool hasUnseenStartDlg = Managers.Achievement.HasDialog(data.AchievementID, "start") ? 
                                     !Managers.Achievement.HasDisplayedDialog(data.AchievementID, "start") : false;
            bool hasUnseenEndDlg   = Managers.Achievement.HasDialog(data.AchievementID, "end") ? 
                                     !Managers.Achievement.HasDisplayedDialog(data.AchievementID, "end") : false;
            // Daily quests never show the dialog marker, whatever their dialogs.
            HasDialog.SetActive(data.IsDaily ? false : hasUnseenStartDlg || hasUnseenEndDlg);
        }

        TitleText.text = data.Name;
        DescriptionText.text = data.Desc;
        Progress.MaxValue = data.MaxProgress;

        // With `showPreviousProgress`, the bar starts at the earlier stored value so that
        // `AnimateProgress` can later move it up to `data.Progress`.
        Progress.Value = showPreviousProgress ? Managers.Achievement.GetPreviousProgressForAchievement(data.AchievementID): data.Progress;

        // the front-end handles the percentage text weirdly, add a throwaway check so that if the max progress is 1, it doesnt show
        // everything else should show the percentage as normal
        if (data.MaxProgress == 1)
        {
            // The percentage text object is optional on the bar, hence the null checks in both
            // branches.
            if (Progress.progressText != null)
            {
                Progress.progressText.gameObject.SetActive(false);
            }
        }
        else
        {
            if (Progress.progressText != null)
            {
                Progress.progressText.gameObject.SetActive(true);
            }
        }

        // A quest is new if either the quest itself or its latest progress has not been seen.
        isNewQuest = Managers.Achievement.IsUnseenAchievement(data.AchievementID) || Managers.Achievement.IsUnseenProgress(data.AchievementID);

        // Quest has been completed - remove it from unseen quest achievements
        if (data.Status == 2)
        {
            isNewQuest = false;
        }

        if (NewQuestIcon != null)
        {
            NewQuestIcon.SetActive(isNewQuest);
        }

        // `questID` is what `ShowInfo` passes to the info callback.
        questID = data.ID;
        model = data;

        // initialize rewards
        int rewardCount = 0;
        if (data.Reward.XP > 0 && rewardCount < Rewards.Length)
        {
            GameObject XPReward = Instantiate(XPPrefab);
            // Passing `false` keeps the prefab's local position and scale relative to the slot, so
            // it sits where the slot is.
            XPReward.transform.SetParent(Rewards[rewardCount].transform, false);
            XPReward.GetComponentInChildren<TextMeshPro>().text = "+" + data.Reward.XP;
            rewardCount++;
        }

        // SC
        if (data.Reward.SoftCurrency > 0 && rewardCount < Rewards.Length)
        {
            GameObject ScReward = Instantiate(SoftCurrencyPrefab);
            ScReward.transform.SetParent(Rewards[rewardCount].transform, false);
            ScReward.GetComponentInChildren<TextMeshPro>().text = "+" + data.Reward.SoftCurrency;
            rewardCount++;
        }

        // HC
        if (data.Reward.HardCurrency > 0 && rewardCount < Rewards.Length)
        {
            GameObject HcReward = Instantiate(HardCurrencyPrefab);
            HcReward.transform.SetParent(Rewards[rewardCount].transform, false);
            HcReward.GetComponentInChildren<TextMeshPro>().text = "+" + data.Reward.HardCurrency;
            rewardCount++;
        }

        //Salvage Points
        if (data.Reward.SalvagePoints > 0 && rewardCount < Rewards.Length)
        {
            GameObject salvageReward = Instantiate(InkPrefab);
            salvageReward.transform.SetParent(Rewards[rewardCount].transform, false);
            salvageReward.GetComponentInChildren<TextMeshPro>().text = "+" + data.Reward.SalvagePoints;
            rewardCount++;
        }

        // Card Pack
        if (data.Reward.Pack > 0 && rewardCount < Rewards.Length)
        {
            // Fallback icon, used when the store item is not found or has an empty icon name.
            string iconSpriteName = "icon_pack1";
            ServiceStoreItemData packData = Managers.Store.GetStoreItemByID(data.Reward.Pack);
            if (packData != null && packData.Icon != string.Empty)
            {
                iconSpriteName = packData.Icon;
            }

            GameObject cardPackReward = Instantiate(PackPrefab);
            cardPackReward.transform.SetParent(Rewards[rewardCount].transform, false);
            cardPackReward.GetComponentInChildren<tk2dSprite>().SetSprite(iconSpriteName);
            rewardCount++;
        }

        // Starter Pack
        if (data.Reward.StarterPack > 0 && rewardCount < Rewards.Length)
        {
            // Starter packs always use the default pack icon. The store is not consulted for them.
            string iconSpriteName = "icon_pack1";

            GameObject starterPackReward = Instantiate(PackPrefab);
            starterPackReward.transform.SetParent(Rewards[rewardCount].transform, false);
            starterPackReward.GetComponentInChildren<tk2dSprite>().SetSprite(iconSpriteName);
            rewardCount++;
        }

        // Cards
        if (data.Reward.Cards.Count > 0 && rewardCount < Rewards.Length)
        {
            string iconSpriteName = "icon_card_001";
            // Only the first card decides the icon, by its rarity. For example, rarity 3 gives
            // "icon_card_003".
            int CardID = data.Reward.Cards[0].ID;
            Card rewardCard = Managers.Card.GetCardByID(CardID);
            if(rewardCard != null)
            {
                iconSpriteName = "icon_card_00" + rewardCard.Rarity;
            }

            GameObject cardReward = Instantiate(CardPrefab);
            cardReward.transform.SetParent(Rewards[rewardCount].transform, false);
            cardReward.GetComponentInChildren<tk2dSprite>().SetSprite(iconSpriteName);
            // The count label reads "x3" for three cards and stays empty for one.
            cardReward.GetComponentInChildren<TextMeshPro>().text = (data.Reward.Cards.Count > 1) ? "x" + data.Reward.Cards.Count : string.Empty;
            rewardCount++;
        }

        // Items
        for (int i = 0; i < data.Reward.Items.Count; i++)
        {
            // Items are looped in full, but only those that still find a free slot are placed.
            if (rewardCount < Rewards.Length)
            {
                int rewardItemID = data.Reward.Items[i].ItemID;

                ServiceItemData rewardItem = Managers.Items.GetItem(rewardItemID);

                GameObject itemReward;
                if (rewardItem.IsMythicFragment)
                {
                    itemReward = Instantiate(MythicFragmentPrefab);
                    CardFragment cardFragment = itemReward.GetComponentInChildren<CardFragment>();
                    // The fragment view is filled from the card whose ID matches the item's
                    // `ItemID`.
                    Card card = Managers.Card.GetCardByID(rewardItem.ItemID);
                    cardFragment.initialize(card);
                }
                else
                {
                    itemReward = Instantiate(ItemPrefab);
                    AssetPrefab item = itemReward.GetComponentInChildren<AssetPrefab>();
                    // The item's art is loaded by asset name, with a loading-wheel prefab used
                    // while it loads.
                    item.LoadAsset(rewardItem.AssetPrefab, "Prefabs/", "Prefabs/LoadWheel");
                }

                itemReward.transform.SetParent(Rewards[rewardCount].transform, false);
                itemReward.GetComponentInChildren<TextMeshPro>().text = "+" + data.Reward.Items[i].Number;
                rewardCount++;
            }
        }
    }

    public void AnimateProgress()
    {
        // Tweens the bar from its current value, which is the earlier progress when
        // `showPreviousProgress` was set, to the quest's current progress.
        StartCoroutine(Progress.ValueTo(_questData.Progress, 1f, 0.1f));
    }

    public void SetOnShowInfo(Action<int> onShowInfo)
    {
        _OnShowInfo = onShowInfo;
    }

    public void ShowInfo()
    {
        // Counted before the expiry check, so a tap on an expired daily quest still counts as the
        // first click.
        TrackFirstClick("quest_toast");

        // Daily quests with no time left show an expiry popup and do not call the info callback.
        if (_questData.IsDaily && questTimeRemaining <= 0)
        {
            Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/Quest Expired Message", string.Empty), null, null, 4, 0);
        }
        else if (_OnShowInfo != null)
        {
            _OnShowInfo(this.questID);
        }
    }

    protected void TrackFirstClick(string clickTarget)
    {
        // The PlayerPrefs flag makes the event go out at most once per device profile.
        bool hasRegClickFromTutorial = ( PlayerPrefs.GetInt("tutorial_click", defaultValue: 0) == 1);
        // While the tutorial is active, or `TutorialSetting` is 1, nothing is recorded. The flag
        // stays unset, so a later click can still send the event.
        bool isHidingInTutorial = (Managers.Tutorial.IsActive || Managers.Player.TutorialSetting == 1);

        if (!hasRegClickFromTutorial && !isHidingInTutorial)
        {
            PlayerPrefs.SetInt("tutorial_click", 1);

            Managers.Analytics.SendBasicEvent("nav_actions", 
                new Dictionary<string, object>(){    
                    { "nav_element_name", clickTarget },
                    { "origin", "tutorial_end" },
                    { "result", "navigation" }
                }
            );
        }
    }
}
