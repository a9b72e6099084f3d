/*
 * Shows a title and message, and when it is hidden it opens a RewardPopup for the given card IDs
 * and optional store item. When that reward popup hides, it calls the handler passed to
 * setOnAfterRewards with this popup. The popup shows with PopSettle and switches to Custom after
 * showing, the mode used with its PopOutAnimation override.
 */
using UnityEngine;

public class RevealCardsPopup : Popup {

	public TMPro.TextMeshPro TitleText;
	public TMPro.TextMeshPro MessageText;
	public Transform Contents;

	private ServiceStoreItemData _storeItem;
	private System.Collections.Generic.List<int> _cardIDs;
	private System.Action<RevealCardsPopup> _onAfterRewards;

	public void setOnAfterRewards(System.Action<RevealCardsPopup> action) {
		_onAfterRewards = action;
	}

	public RevealCardsPopup Init(string title, string message, System.Collections.Generic.List<int> cardIDs, ServiceStoreItemData item = null) {
		base.Init();
		HideSound = string.Empty;

		TitleText.text = title;
		MessageText.text = message;
		_storeItem = item;
		_cardIDs = cardIDs;

		// Every hide of this popup opens the reward popup, whatever triggered the hide.
		this.setOnBeforeHide((x) => {
			ShowRewards();
		});

		return this;
	}

	public override AbstractGoTween PopOutAnimation() {
		var chain = new GoTweenChain();
		// The contents scale up to 1.1 over 0.075 s and then shrink to 0.5 over 0.1 s.
		var up = new GoTween(Contents, 0.075f, new GoTweenConfig().scale(new Vector3(1.1f, 1.1f, 1.1f), false).setEaseType(GoEaseType.QuadOut));
		var down = new GoTween(Contents, 0.1f, new GoTweenConfig().scale(new Vector3(0.5f, 0.5f, 0.5f), false).setEaseType(GoEaseType.QuadIn));
		chain.append(up).append(down);
		return chain;
	}

	public override void OnShow() {
		base.OnShow();
		PopAnimation = TPopAnimation.PopSettle;
	}

	public override void OnAfterShow() {
		base.OnAfterShow();
		PopAnimation = TPopAnimation.Custom;
	}

	private void ShowRewards() {
		var rewards = Managers.Popup.Load<RewardPopup>().Init(_cardIDs, _storeItem, false, null, string.Empty, true, true);
		rewards.setOnHide((x) => {
			// With no handler set, the reward popup still shows, but nothing runs when it hides.
			if (_onAfterRewards != null) {
				_onAfterRewards(this);
			}
		});
		rewards.ShowNext();
	}
	
}
