/*
 * Runs the claim flow for a completed event milestone. After the pop-in finishes, OnAfterShow
 * turns touch off, shows a loader and starts the claim request, picking the cycling or plain
 * variant from the event data. OnRewardClaimed turns touch back on, spawns a looping reward crate
 * and sets a before-hide hook. On success that hook opens a RewardPopup whose hide broadcasts
 * achievement updates. On failure it goes straight to the after-rewards callback. ShowRewards sets
 * the flag that ends the crate loop.
 */
using UnityEngine;
using System.Collections;
using Spine.Unity;
using LanviMex.Utils;
using DG.Tweening;
using Prime31;

public class EventMilestoneCompletePopup : Popup {
  public Transform Contents;
  public GameObject Loading;
  public SkeletonAnimation RewardBox;

  private ServiceEventData _eventData;
  private System.Action<EventMilestoneCompletePopup> _onAfterRewards;

  /// <summary>
  /// Stays false until ShowRewards runs, so SpawnRewardBox keeps replaying the idle crate until the
  /// rewards are shown.
  /// </summary>
  private bool _hasClickedBox = false;

  public EventMilestoneCompletePopup Init(ServiceEventData eventData) {
    base.Init();
    PopAnimation = TPopAnimation.Custom;

    ShowSound = "UI/lanvimex_quest_complete";
    HideSound = string.Empty;

    // The loader and the crate stay hidden until OnAfterShow and the claim response turn them on.
    Loading.SetActive(false);
    RewardBox.gameObject.SetActive(false);

    _eventData = eventData;

    return this;
  }

  public override AbstractGoTween PopOutAnimation() {
    // Animates Contents rather than the popup root: it grows to 1.1 scale in 0.075 s, then shrinks
    // to 0.5 in 0.1 s.
    GoTweenChain out_chain = new GoTweenChain();
    GoTween out_anticipate = new GoTween(Contents, 0.075f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadOut));
    GoTween out_popout = new GoTween(Contents, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 0.5f)).setEaseType(GoEaseType.QuadIn));
    out_chain.append(out_anticipate).append(out_popout);
    return out_chain;
  }

  public override AbstractGoTween PopInAnimation() {
    // Starts at half scale, so the chain grows to 1.1 and settles at 1, taking 0.175 s in all.
    transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
    GoTween up = new GoTween(transform, 0.1f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f)).setEaseType(GoEaseType.QuadIn));

    GoTween down = new GoTween(transform, 0.075f, new GoTweenConfig().scale(new Vector3(1f, 1f, 1f)).setEaseType(GoEaseType.QuadOut));

    GoTweenChain mychain = new GoTweenChain();
    mychain.append(up).append(down);
    return mychain;
  }

  public override void OnAfterShow() {
    base.OnAfterShow();
    // Touch stays off for the whole request and is turned back on in OnRewardClaimed.
    IsTouchEnabled = false;
    Loading.SetActive(true);
    if (_eventData.IsCycling) {
      StartCoroutine(Managers.Events.ClaimCyclingMilestoneRewards(_eventData.EventID, _eventData.CycleID, OnRewardClaimed));
    } else {
      StartCoroutine(Managers.Events.ClaimMilestoneRewards(_eventData.EventID, OnRewardClaimed));
    }
  }

  void OnRewardClaimed(ClaimEventRewardsResponse response) {
    IsTouchEnabled = true;
    Loading.SetActive(false);

    StartCoroutine(SpawnRewardBox());

    // On failure the crate still spawns, but CanClose is not set here, and hiding only forwards to
    // the after-rewards callback.
    if (!response.Response.Result) {
      setOnBeforeHide((Popup x) => {
        if (_onAfterRewards != null) {
          _onAfterRewards(this);
        }
      });
      return;
    }

    var reward = response.rewards;
    setOnBeforeHide((Popup x) => {
      ShowRewards(reward);
    });

    CanClose = true;

    Debug.Log(response.Response.Result ? "Claim milestone success: " + _eventData.Name : "Claim milestone fail: " + _eventData.Name);
  }

  IEnumerator SpawnRewardBox() {
    RewardBox.gameObject.SetActive(true);
    yield return StartCoroutine(LanviMex.Utils.ScreenUtil.Play(RewardBox, "Crate_V2_Spawn", 0));

    // Each pass restarts the loop animation and takes about 4.05 s (0.35 + 1.5 + 2.2). The flag is
    // checked only between passes.
    while (!_hasClickedBox) {
      RewardBox.state.SetAnimation(0, "Crate_V2_Loop", false);
      yield return new WaitForSeconds(0.35f);
      Managers.Audio.PlaySound("UI/lanvimex_crate_open_intro");
      yield return new WaitForSeconds(1.5f);
      Managers.Audio.PlaySound("UI/lanvimex_crate_open_intro");
      yield return new WaitForSeconds(2.2f);
    }
  }

  void ShowRewards(ServiceRewardData reward) {
    _hasClickedBox = true;

    RewardPopup popup = Managers.Popup.Load<RewardPopup>().Init(reward, null, false, "UI/lanvimex_crate_open", LanviMex.Utils.LocalizationUtil.LocalizeUI("Milestone Rewards"), true, true);
    popup.setOnHide((Popup p) => {
      Messenger.Broadcast("ACHIEVEMENTS_UPDATED");

      // An ID of 0 or less is treated as having no next achievement, so no progress broadcast is
      // sent.
      int nextAchievementId = Managers.Achievement.GetNextAchievementID();
      if (nextAchievementId > 0) {
        Messenger<int>.Broadcast("ACHIEVEMENT_PROGRESS_UPDATED", nextAchievementId);
      }

      if (_onAfterRewards != null) {
        _onAfterRewards(this);
      }
    });
    popup.ShowNext();
  }

  public void setOnAfterRewards(System.Action<EventMilestoneCompletePopup> action){
    _onAfterRewards = action;
  }
}
