/*
 * Completes one quest on the server while the popup is open. With autoComplete it then closes at
 * once; otherwise it shows a looping reward crate and passes control to a reward popup when the
 * popup hides. Init must run before showing, because OnAfterShow reads questData for the request.
 * SpawnRewardBox and ShowRewards share _hasClickedBox, and the crate loops until ShowRewards sets
 * it. The delegate given to setOnAfterRewards runs at the end of either path, so it must be set
 * before the popup hides.
 */
using System;
using System.Collections;
using LanviMex.Data;
using LanviMex.Utils;
using Spine.Unity;
using UnityEngine;

public class QuestCompletePopup : Popup
{
    public QuestView Quest;
    public Transform Contents;
    public GameObject Loading;
    public SkeletonAnimation RewardBox;

    private ServiceAchievementData questData;
    private Action<QuestCompletePopup> _onAfterRewards;
    private bool _hasClickedBox;
    private bool _autoComplete;

    /// <summary>
    /// Resets the popup for one quest. The spinner and crate start hidden and are switched on later
    /// by OnAfterShow and SpawnRewardBox. autoComplete picks the path OnCompleteAchievement takes.
    /// </summary>
    public QuestCompletePopup Init(ServiceAchievementData questData, bool autoComplete = false)
    {
        base.Init();

        PopAnimation = TPopAnimation.Custom;
        ShowSound = "UI/lanvimex_quest_complete";
        HideSound = string.Empty;

        Loading.SetActive(false);
        RewardBox.gameObject.SetActive(false);

        Quest.initialize(questData, true);
        this.questData = questData;
        _autoComplete = autoComplete;

        return this;
    }

    /// <summary>
    /// Shrinks only Contents, not the whole popup: 0.075s BackOut to 1.1, then 0.1s linear down to
    /// 0.5, chained in that order.
    /// </summary>
    public override AbstractGoTween PopOutAnimation()
    {
        GoTweenChain chain = new GoTweenChain();

        GoTween tween1 = new GoTween(Contents, 0.075f, new GoTweenConfig()
            .scale(new Vector3(1.1f, 1.1f, 1.1f))
            .setEaseType(GoEaseType.BackOut)
        );
        GoTween tween2 = new GoTween(Contents, 0.1f, new GoTweenConfig()
            .scale(new Vector3(0.5f, 0.5f, 0.5f))
            .setEaseType(GoEaseType.Linear)
        );

        chain.append(tween1).append(tween2);

        return chain;
    }
    /// <summary>
    /// Grows the whole transform from 0.5 to 1.1 in 0.1s, then settles to 1 in 0.075s, the reverse
    /// of PopOutAnimation.
    /// </summary>
    public override AbstractGoTween PopInAnimation()
    {
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        GoTween tween1 = new GoTween(transform, 0.1f, new GoTweenConfig()
            .scale(new Vector3(1.1f, 1.1f, 1.1f))
            .setEaseType(GoEaseType.Linear)
        );
        GoTween tween2 = new GoTween(transform, 0.075f, new GoTweenConfig()
            .scale(new Vector3(1.0f, 1.0f, 1.0f))
            .setEaseType(GoEaseType.BackOut)
        );

        GoTweenChain chain = new GoTweenChain();
        chain.append(tween1).append(tween2);

        return chain;
    }

    public override void OnAfterShow()
    {
        base.OnAfterShow();

        IsTouchEnabled = false;
        Loading.SetActive(true);

        Managers.Achievement.CompleteAchievement(questData.AchievementID, OnCompleteAchievement);
    }


    private void OnCompleteAchievement(CompleteAchievementResponse response)
    {
        IsTouchEnabled = true;

        Managers.Achievement.MarkAchievementCompleted(questData.AchievementID);

        Loading.SetActive(false);

        // Auto-complete skips the crate and the reward popup. The popup hides at once, and its
        // hide handler does the same broadcasts and callback that ShowRewards attaches to the
        // reward popup.
        if (_autoComplete)
        {
            setOnHide(delegate {
                Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
                
                // Check for an existing quest in progress
                int questID = Managers.Achievement.GetNextAchievementID();
                if (questID > 0)
                {
                    Messenger<int>.Broadcast("ACHIEVEMENT_PROGRESS_UPDATED", questID);
                }

                if (_onAfterRewards != null)
                    _onAfterRewards(this);
            });
            Hide();
            return;
        }

        // The crate spawns for both results. On a failed result, closing only runs the
        // after-rewards callback, with no reward popup and no broadcasts.
        StartCoroutine(SpawnRewardBox());

        if (!response.Response.Result)
        {
            setOnBeforeHide(delegate {
                if(_onAfterRewards != null)
                    _onAfterRewards(this);
            });
            return;
        }

        // Server rewards are used when sent. Otherwise the quest's own reward is used, with one
        // level-1 card added per new card; for example, two new cards add two entries to
        // reward.Cards.
        ServiceRewardData reward = questData.Reward;
        if (response.Rewards != null)
        {
            reward = response.Rewards;
        }
        else
        {
            foreach (var card in response.NewCards)
            {
                ServiceRewardUnitData cardReward = new ServiceRewardUnitData();
                cardReward.ID = card.CardID;
                cardReward.Level = 1;
                reward.Cards.Add(cardReward);
            }
        }

        // The rewards appear only when the popup starts to close. CanClose is set only on this
        // success path.
        setOnBeforeHide(delegate {
            ShowRewards(reward);
        });

        CanClose = true;
        Debug.Log(response.Response.Result ? "Quest Complete Success:" + questData.Name : "Quest Complete Fail:" + questData.Name);
    }

    /// <summary>
    /// After the spawn animation, replays the loop animation with two intro sounds, one pass every
    /// 4.05s (0.35 + 1.5 + 2.2). _hasClickedBox is checked only between passes.
    /// </summary>
    private IEnumerator SpawnRewardBox()
    {
        RewardBox.gameObject.SetActive(true);
        yield return StartCoroutine(ScreenUtil.Play(RewardBox, "Crate_V2_Spawn", 0));
        while (!_hasClickedBox)
        {
            RewardBox.state.SetAnimation(0, "Crate_V2_Loop", false);
            yield return new WaitForSeconds(0.35f);
            Managers.Audio.PlaySound("UI/lanvimex_crate_open_intro");
            yield return new WaitForSeconds(1.5f);
            Managers.Audio.PlaySound("UI/lanvimex_crate_open_intro");
            yield return new WaitForSeconds(2.2f);
        }
    }

    /// <summary>
    /// Stops the crate loop, then queues the reward popup. When that popup hides, quest lists are
    /// told to update, progress is announced for the next quest ID if it is above 0, and the
    /// after-rewards callback runs.
    /// </summary>
    private void ShowRewards(ServiceRewardData reward)
    {
        _hasClickedBox = true;

        RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(reward, null, false, "UI/lanvimex_crate_open", LocalizationUtil.LocalizeUI("Quest Rewards"), true, true);

        popup.setOnHide(delegate {
            Messenger.Broadcast("ACHIEVEMENTS_UPDATED");
            
            // Check for an existing quest in progress
            int questID = Managers.Achievement.GetNextAchievementID();
            if (questID > 0)
            {
                Messenger<int>.Broadcast("ACHIEVEMENT_PROGRESS_UPDATED", questID);
            }

            if (_onAfterRewards != null)
            _onAfterRewards(this);
        });
        
        // Make the reward popup appear after this popup is gone
        popup.ShowNext();
    }

    public void setOnAfterRewards(Action<QuestCompletePopup> action)
    {
        _onAfterRewards = action;
    }
}
