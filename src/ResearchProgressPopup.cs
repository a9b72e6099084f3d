/*
 * Shows the research progress for the combo at Index, with its two cards, a live countdown, the
 * cost to finish now and a scrollable row of research-boost items. Init loads the card views once,
 * hides the character and chalkboard, and calls Refresh. Refresh rebuilds the cards and the items
 * and sets researchTimeRemaining to -1. That makes Update fetch the time left again and then count
 * it down locally each frame. Using a boost item calls Refresh again, so the timer picks up the
 * shortened time. The pop animations slide the character and chalkboard in and out and end at
 * their starting positions.
 */
using UnityEngine;

public class ResearchProgressPopup : Popup {
	public PrefabProxy Card1Proxy;
	public PrefabProxy Card2Proxy;
	public CardViewFull Card1 { get; private set; }
	public CardViewFull Card2 { get; private set; }
	public TMPro.TextMeshPro InfoText;
	public GameObject FinishNowButton;
	public TMPro.TextMeshPro[] CostTexts;
	public Transform[] CostIcons;
	public Transform Character;
	public Transform Chalkboard;
	public tk2dUIScrollableArea ItemsScroller;
	public tk2dUILayoutContainerSizer ItemsContainer;
	public GameObject ItemPrefab;

	/// <summary>
	/// Set through setOnFinishNow. It is given Index when the finish-now action fires.
	/// </summary>
	private System.Action<int> _onFinishNow;
	/// <summary>
	/// Seconds left as counted locally. -1 means Update must fetch it again from Managers.Combo,
	/// and 0 means the research is complete.
	/// </summary>
	private float researchTimeRemaining;
	private int finishNowCost;
	public int Index { get; private set; }

	/// <summary>
	/// The card views load only on the first call, so calling Init again on the same popup reuses
	/// them. The character and chalkboard stay hidden until the pop-in animation shows them.
	/// </summary>
	public ResearchProgressPopup Init(int index) {
		base.Init();
		if (Card1 == null) {
			Card1 = Card1Proxy.LoadPrefab().GetComponent<CardViewFull>();
		}
		if (Card2 == null) {
			Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();
		}
		PopAnimation = TPopAnimation.Custom;
		ShowSound = "UI/lanvimex_swipe";
		HideSound = "UI/lanvimex_swipe";

		Index = index;
		Character.gameObject.SetActive(false);
		Chalkboard.gameObject.SetActive(false);
		Refresh();
		return this;
	}

	void Refresh() {
		// Resets the timer to -1 so the next Update fetches the time left again, for example after
		// a boost item has shortened the research.
		researchTimeRemaining = -1;

		var combo = Managers.Combo.GetResearchedCombo(Index);
		Card1.initialize(new ServiceCardData(combo.comboCard1ID, 1), CardView.CardStatus.offScreen);
		Card2.initialize(new ServiceCardData(combo.comboCard2ID, 1), CardView.CardStatus.offScreen);

		var items = Managers.Items.Items.FindAll(x => x.IsResearchBoost);
		ItemsContainer.Clear();
		for (int i = 0; i < items.Count; i++) {
			var qty = Managers.Items.GetNumItem(items[i].ItemID);
			// The item prefab carries two ItemView components. Both get the item and quantity, but
			// only the first gets its collider and button switched.
			var lst = Instantiate(ItemPrefab).GetComponents<ItemView>();
			lst[0].gameObject.SetActive(true);
			ItemsContainer.AddLayout(lst[0].GetComponent<tk2dUILayout>(), tk2dUILayoutItem.FixedSizeLayoutItem());
			lst[0].initialize(items[i]);
			lst[1].initialize(items[i]);
			lst[0].QuantityText.text = "x" + qty;
			lst[1].QuantityText.text = "x" + qty;
			// With a quantity of 0 the item can't be tapped, and its button is forced into the
			// down state to show that.
			if (qty > 0) {
				lst[0].GetComponent<BoxCollider>().enabled = true;
				lst[0].GetComponent<tk2dUIUpDownButton>().enabled = true;
			} else {
				lst[0].GetComponent<BoxCollider>().enabled = false;
				lst[0].GetComponent<tk2dUIUpDownButton>().enabled = false;
				lst[0].GetComponent<tk2dUIUpDownButton>().upStateGO.SetActive(false);
				lst[0].GetComponent<tk2dUIUpDownButton>().downStateGO.SetActive(true);
			}
		}
		// The scroller's content length is the container's inner width, so the items scroll
		// horizontally.
		ItemsScroller.ContentLength = ItemsContainer.GetInnerSize().x;
	}

	public override AbstractGoTween PopInAnimation() {
		var seq = new GoTweenFlow();
		seq.autoRemoveOnComplete = true;

		Go.killAllTweensWithTarget(Character);
		var goChar01 = new GoTweenChain();
		goChar01.autoRemoveOnComplete = true;
		goChar01.append(new GoTween(Character, 0.15f, new GoTweenConfig().localPosition(new Vector3(5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null));
		goChar01.append(new GoTween(Character, 0.10f, new GoTweenConfig().localPosition(new Vector3(-1f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
		seq.insert(0.1f, goChar01);

		Go.killAllTweensWithTarget(Chalkboard);
		var goChalk01 = new GoTweenChain();
		goChalk01.autoRemoveOnComplete = true;
		goChalk01.append(new GoTween(Chalkboard, 0.25f, new GoTweenConfig().localPosition(new Vector3(-12f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null));
		goChalk01.append(new GoTween(Chalkboard, 0.10f, new GoTweenConfig().localPosition(new Vector3(1f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
		seq.insert(0f, goChalk01);

		// The begin handler moves the character 4 left and the chalkboard 11 right before they
		// appear. The relative tweens then bring them back: character -4 +5 -1 = 0, chalkboard +11
		// -12 +1 = 0.
		seq.setOnBeginHandler((a) => {
			Character.localPosition += new Vector3(-4f, 0f, 0f);
			Chalkboard.localPosition += new Vector3(11f, 0f, 0f);
			Character.gameObject.SetActive(true);
			Chalkboard.gameObject.SetActive(true);
		});

		return seq;
	}

	public override AbstractGoTween PopOutAnimation() {
		var seq = new GoTweenFlow();
		seq.autoRemoveOnComplete = true;

		Go.killAllTweensWithTarget(Character);
		var goChar01 = new GoTweenChain();
		goChar01.autoRemoveOnComplete = true;
		goChar01.append(new GoTween(Character, 0.10f, new GoTweenConfig().localPosition(new Vector3(1f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
		goChar01.append(new GoTween(Character, 0.15f, new GoTweenConfig().localPosition(new Vector3(-5f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null));
		seq.insert(0f, goChar01);

		Go.killAllTweensWithTarget(Chalkboard);
		var goChalk01 = new GoTweenChain();
		goChalk01.autoRemoveOnComplete = true;
		goChalk01.append(new GoTween(Chalkboard, 0.10f, new GoTweenConfig().localPosition(new Vector3(-1f, 0f, 0f), true).setEaseType(GoEaseType.QuadOut), null));
		goChalk01.append(new GoTween(Chalkboard, 0.25f, new GoTweenConfig().localPosition(new Vector3(12f, 0f, 0f), true).setEaseType(GoEaseType.QuadIn), null));
		seq.insert(0f, goChalk01);

		// The tweens leave the character at +1 -5 = -4 and the chalkboard at -1 +12 = +11. These
		// shifts undo that, so the next pop-in starts from the same place.
		seq.setOnCompleteHandler((a) => {
			Character.gameObject.SetActive(false);
			Chalkboard.gameObject.SetActive(false);
			Character.localPosition += new Vector3(4f, 0f, 0f);
			Chalkboard.localPosition += new Vector3(-11f, 0f, 0f);
		});

		return seq;
	}

	void Update() {

		if (researchTimeRemaining < 0) {
			// A negative time from the manager is clamped to 0, which shows the popup as complete.
			researchTimeRemaining = Managers.Combo.GetResearchTimeLeft(Index);
			if (researchTimeRemaining < 0) {
				researchTimeRemaining = 0;
			}
		}

		if (researchTimeRemaining > 0) {
			researchTimeRemaining = Mathf.Max(0, researchTimeRemaining - Time.deltaTime);
			FinishNowButton.SetActive(true);
		}

		//Hide Finish Now button once research is complete
		if (researchTimeRemaining == 0) {
			InfoText.text = LanviMex.Utils.LocalizationUtil.getLocalizedString("UI Text/Research Complete!", "Research Complete!");
			FinishNowButton.SetActive(false);
			return;
		}

		// The remaining time is rounded up, so 3725.2 s becomes 3726 s and shows as 01:02:06.
		// Hours come from TotalHours, so times over a day show, for example, 25:00:00.
		System.TimeSpan result = System.TimeSpan.FromSeconds(Mathf.Ceil(researchTimeRemaining));
		InfoText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)result.TotalHours, result.Minutes, result.Seconds);

		//Update finish now cost
		finishNowCost = Managers.Tutorial.IsActive ? 0 : Managers.Store.GetFinishNowCost(researchTimeRemaining);
		foreach (var text in CostTexts) {
			text.text = finishNowCost.ToString();
		}
		foreach (var icon in CostIcons) {
			// A one-digit cost puts the icon at x 1.31 and a longer cost puts it at x 1.15. The
			// icon's y and z stay unchanged.
			icon.localPosition = new Vector3(finishNowCost < 10 ? 1.31f : 1.15f, icon.localPosition.y, icon.localPosition.z);
		}
	}

	public void setOnFinishNow(System.Action<int> action) {
		_onFinishNow = action;
	}

	public void OnFinishNow() {

		if (_onFinishNow != null) {
			_onFinishNow(this.Index);
		}
	}

	public override void OnShow() {
		base.OnShow();
		if (Managers.Tutorial.IsActive) {
			Managers.Tutorial.EventTriggered("researchProgressOpened");
		}
	}

	/// <summary>
	/// Does nothing once the research is done. Otherwise it blocks touch and shows a loading popup
	/// until the item-use callback hides it, turns touch back on and refreshes the timer and
	/// quantities.
	/// </summary>
	private void OnBoostTap(tk2dUIItem button) {

		if (Managers.Combo.GetResearchTimeLeft(Index) <= 0) {
			return;
		}

		IsTouchEnabled = false;
		var loadPopup = Managers.Popup.Loading(LanviMex.Utils.LocalizationUtil.LocalizeUI("Processing..."));
		loadPopup.Show();

		Managers.Items.UseResearchSpeedUpItem(button.GetComponent<ItemView>().itemID, Index, (response) => {
			loadPopup.Hide();
			IsTouchEnabled = true;
			Refresh();
		});
	}
}
