/*
 * Horizontal scrolling list of mission rewards, built on a tk2d layout container. SetRewards must
 * run first. It stores the reward data that ScrollToReward and ShowUnlock search, reuses or
 * creates one MissionReward per entry, and hooks card-sprite input to handlers. Those handlers
 * pass the reward and its list index to the owner's callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionRewardList : MonoBehaviour {
	public tk2dUIScrollableArea ScrollPane;
	public tk2dUILayoutContainerSizer ItemContainer;

	public GameObject MissionRewardPrefab;

	public System.Action<MissionReward, int> OnRewardClick { get; set; }
	public System.Action<MissionReward, int> OnRewardDown { get; set; }
	public System.Action<MissionReward, int> OnRewardUp { get; set; }

	private List<ServiceMissionRewardData> _rewards;

	public void SetRewards(List<ServiceMissionRewardData> rewardList, int level, bool levelLocked) {
		this._rewards = rewardList;

		// Layout items are reused by index, and extra ones are made from the prefab and appended.
		// Leftover items beyond the list are only deactivated, not destroyed.
		for (int i = 0; i < rewardList.Count; ++i) {
			MissionReward reward;
			if (i < ItemContainer.ItemCount) {
				reward = ItemContainer.layoutItems[i].gameObj.GetComponent<MissionReward>();
			} else {
				reward = (Instantiate(MissionRewardPrefab) as GameObject).GetComponent<MissionReward>();
				ItemContainer.AddLayout(reward.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			}
			reward.gameObject.SetActive(true);
			LanviMex.Utils.ScreenUtil.SetLayer(reward.gameObject, this.gameObject.layer, true);
			reward.initialize(rewardList[i], level, levelLocked);
			if (reward.CardSprite != null) {
				// Each handler is removed before it is added, so a reused item ends up with
				// exactly one subscription per event.
				reward.CardSprite.GetComponent<tk2dUIItem>().OnDownUIItem -= _OnRewardUIItemDown;
				reward.CardSprite.GetComponent<tk2dUIItem>().OnDownUIItem += _OnRewardUIItemDown;
				reward.CardSprite.GetComponent<tk2dUIItem>().OnUpUIItem -= _OnRewardUIItemUp;
				reward.CardSprite.GetComponent<tk2dUIItem>().OnUpUIItem += _OnRewardUIItemUp;
				reward.CardSprite.GetComponent<tk2dUIItem>().OnClickUIItem -= _OnRewardUIItemClick;
				reward.CardSprite.GetComponent<tk2dUIItem>().OnClickUIItem += _OnRewardUIItemClick;
			}
		}
		for (int i = rewardList.Count; i < ItemContainer.ItemCount; ++i) {
			ItemContainer.layoutItems[i].gameObj.SetActive(false);
		}
		ItemContainer.Refresh();
		// Content length follows the refreshed container width, and the content scrolls back to
		// its start at x 0.
		ScrollPane.ContentLength = ItemContainer.GetInnerSize().x;
		Vector3 pos = ScrollPane.contentContainer.transform.localPosition;
		pos.x = 0;
		ScrollPane.contentContainer.transform.localPosition = pos;
	}

	public IEnumerator ScrollToReward(int Level) {
		// Picks the last reward whose MinLevel is at most Level, and falls back to index 0 when
		// none matches.
		int index = Mathf.Max(0, _rewards.FindLastIndex(x => x.MinLevel <= Level));
		var item = ItemContainer.layoutItems[index];
		float posX = -item.gameObj.transform.localPosition.x;
		float ItemWidth = (item.layout.bMax - item.layout.bMin).x;
		// Centers the item, then clamps the offset between the content end and 0. Example: an item
		// at x 500, width 100, visible length 400 and content 1200 gives -500 + 200 - 50 = -350.
		// That lies inside [-800, 0], so the content tweens there over half a second.
		posX = posX + ScrollPane.VisibleAreaLength * 0.5f - ItemWidth * 0.5f;
		float minPosX = ScrollPane.VisibleAreaLength - ScrollPane.ContentLength;
		posX = Mathf.Max(Mathf.Min(posX, 0), minPosX);
		// When the clamp gives 0, the item already fits at the start, so there is no tween and no
		// wait.
		if (posX < 0) {
			var pos = ScrollPane.contentContainer.transform.localPosition;
			pos.x = posX;
			Go.addTween(new GoTween(ScrollPane.contentContainer.transform, 0.5f, new GoTweenConfig().localPosition(pos).setEaseType(GoEaseType.SineOut)));
			yield return new WaitForSeconds(0.5f);
		}
	}

	public IEnumerator ShowUnlock(int Level) {
		int index = Mathf.Max(0, _rewards.FindLastIndex(x => x.MinLevel <= Level));
		var item = ItemContainer.layoutItems[index];
		var reward = item.gameObj.GetComponent<MissionReward>();
		// IsLocked is set before the unlock tween plays. The coroutine waits one frame, not for
		// the tween to finish.
		reward.IsLocked = true;
		AbstractGoTween tween = reward.UnlockTween();
		tween.play();
		Managers.Audio.PlaySound("Map/lanvimex_adventure_level_unlock");
		yield return null;
	}

	private void _OnRewardUIItemClick(tk2dUIItem item) {
		if (OnRewardClick != null) {
			// The tapped object is matched to the layout item that owns it as a card sprite, and
			// that item's index becomes the mastery argument.
			MissionReward reward = ItemContainer.layoutItems.Find(x => x.gameObj.GetComponent<MissionReward>().CardSprite.gameObject == item.gameObject).gameObj.GetComponent<MissionReward>();
			int mastery = ItemContainer.layoutItems.FindIndex(x => x.gameObj == reward.gameObject);
			OnRewardClick(reward, mastery);
		}
	}

	private void _OnRewardUIItemDown(tk2dUIItem item) {
		if (OnRewardDown != null) {
			MissionReward reward = ItemContainer.layoutItems.Find(x => x.gameObj.GetComponent<MissionReward>().CardSprite.gameObject == item.gameObject).gameObj.GetComponent<MissionReward>();
			int mastery = ItemContainer.layoutItems.FindIndex(x => x.gameObj == reward.gameObject);
			OnRewardDown(reward, mastery);
		}
	}

	private void _OnRewardUIItemUp(tk2dUIItem item) {
		if (OnRewardUp != null) {
			MissionReward reward = ItemContainer.layoutItems.Find(x => x.gameObj.GetComponent<MissionReward>().CardSprite.gameObject == item.gameObject).gameObj.GetComponent<MissionReward>();
			int mastery = ItemContainer.layoutItems.FindIndex(x => x.gameObj == reward.gameObject);
			OnRewardUp(reward, mastery);
		}
	}
}
