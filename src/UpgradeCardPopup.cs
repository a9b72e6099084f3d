/*
 * A popup that shows a card's current level beside its next-level preview, and either upgrades
 * that card by one level or fuses it with a matching second card. Init loads the card views and
 * copies the deck card into a private working record. It then calls RefreshUpgradeDisplay, which
 * recomputes costs and switches the buttons between the upgrade, fuse and max-level states. The
 * button handlers go through OnUpgradeCard, which checks funds and deck size, may open a confirm
 * popup, and then starts the UpgradeCard or FuseCards coroutine. Those coroutines raise the local
 * level, optionally wait for the server, animate, and leave changesMade and needCardScrollerUpdate
 * set for the caller. Local currency totals are kept in step by Messenger listeners added in Awake
 * and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using LanviMex.Utils;

/// <summary>
/// Init must run before the pop-in animation, because PopInAnimation reads sourceCard and the card
/// views that Init loads.
/// </summary>
public class UpgradeCardPopup : Popup
{
	/// <summary>
	/// Proxy for the clone card that flies from the source card's screen position to the popup
	/// centre, and back on close.
	/// </summary>
	public PrefabProxy				CardProxy;
	public PrefabProxy				Card2Proxy;
	public PrefabProxy				UpgradeResultCardProxy;
	
	/// <summary>
	/// Hidden until the clone card lands, throughout the fusion animation, and from the start of
	/// the pop-out.
	/// </summary>
	public GameObject				UIContainer;
	
	public TextMeshPro				UpgradeTitleText;
	public GameObject				MaxLevelMessage;
	public GameObject				UpgradeButton;
	public GameObject				InstantUpgradeButton;
	public GameObject				FuseButton;
	/// <summary>
	/// Each entry in these arrays is updated together in one loop, so every button variant shows
	/// the same label, cost and icon layout.
	/// </summary>
	public TextMeshPro[]			UpgradeButtonTexts;
	public TextMeshPro[]			UpgradeCostTexts;
	public TextMeshPro[]			InstantUpgradeCostTexts;
	/// <summary>
	/// Each transform here needs children named "SalvagePointsIcon" and "SoftCurrencyIcon", because
	/// RefreshUpgradeDisplay finds them by name.
	/// </summary>
	public Transform[]				UpgradeButtonIcons;
	/// <summary>
	/// Each transform here needs children named "HardCurrencyIcon" and "SoftCurrencyIcon", found by
	/// name in RefreshUpgradeDisplay.
	/// </summary>
	public Transform[]				InstantUpgradeButtonIcons;
	
	/// <summary>
	/// Shows totalSalvagePoints: it is set directly by the Messenger handlers and animated after a
	/// normal upgrade.
	/// </summary>
	public SalvagePointsBar			SalvagePointsCounter;
	public HardCurrencyBar			HardCurrencyCounter;
	
	/// <summary>
	/// Shown only for rarity 5 cards: the bar's max is the fragment cost of the next level and its
	/// value is the fragments owned.
	/// </summary>
	public tk2dUIProgressBar		FragmentsProgress;
	public CardFragment				FragmentIcon;
	
	/// <summary>
	/// Rarity 5 cards use the Mythic animation and its card; all other cards use this one.
	/// </summary>
	public SkeletonAnimation		CardUpgradeAnimation;
	public PrefabProxy				CardUpgradeAnimationCardProxy;
	public SkeletonAnimation		MythicUpgradeAnimation;
	public PrefabProxy				MythicUpgradeAnimationCardProxy;
	
	public SkeletonAnimation		CardFusionAnimation;
	public PrefabProxy				CardFusionAnimationTopCardProxy;
	public PrefabProxy				CardFusionAnimationBottomCardProxy;
	public PrefabProxy				CardFusionAnimationResultCardProxy;

	/// <summary>
	/// Touch input is turned back on only when this tutorial step is complete, so while it is still
	/// pending the popup stays untouchable after an upgrade or fusion.
	/// </summary>
	private const int UPGRADE_TUTORIAL_2_ID = 501;

	/// <summary>
	/// The card in the calling list. It is hidden while the popup is open and made visible again
	/// when the pop-out animation ends.
	/// </summary>
	private CardViewFull			sourceCard;
	/// <summary>
	/// The second card that a fusion consumes, or null when none exists. It is removed from the
	/// inventory when the popup shows and added back on close, unless FuseCards cleared it first.
	/// </summary>
	private ServiceDeckCardData		fusionCardPairData;
	
	/// <summary>
	/// Running totals seeded from the player in Awake and then adjusted only by this popup's
	/// message handlers and UpgradeCard.
	/// </summary>
	private int						totalSalvagePoints;
	private int						totalHardCurrency;
	
	/// <summary>
	/// For rarity 5 this is the soft-currency cost and numFragmentsToUpgrade is the fragment cost.
	/// Otherwise it is the salvage cost and instantUpgradeCost is the hard-currency cost.
	/// </summary>
	private int						upgradeCost;
	private int						instantUpgradeCost;
	private int						numFragmentsToUpgrade;

	/// <summary>
	/// Nothing shown resets this flag, so after the first confirmation every later instant upgrade
	/// on this instance skips the gem prompt.
	/// </summary>
	private bool					_gemsConfirmed;


	/// <summary>
	/// Registers the currency handlers for the lifetime of this component. OnDestroy must remove
	/// the same four listeners.
	/// </summary>
	private void Awake()
	{
		totalSalvagePoints = Managers.Player.SalvagePoints;
		totalHardCurrency = Managers.Player.HardCurrency;

		Messenger<int>.AddListener("ADD_SALVAGE_POINTS_FOR_RECYCLE", addSalvagePoints);
		Messenger<int>.AddListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
		Messenger<int>.AddListener("DEDUCT_HARD_CURRENCY_FOR_CARD_UPGRADE", deductHardCurrency);
		Messenger.AddListener("TUTORIAL_DEACTIVATED", EndTutorial);
	}
	
	private void OnDestroy()
	{
		Messenger<int>.RemoveListener("ADD_SALVAGE_POINTS_FOR_RECYCLE", addSalvagePoints);
		Messenger<int>.RemoveListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
		Messenger<int>.RemoveListener("DEDUCT_HARD_CURRENCY_FOR_CARD_UPGRADE", deductHardCurrency);
		Messenger.RemoveListener("TUTORIAL_DEACTIVATED", EndTutorial);
	}

	private void EndTutorial()
	{
		// Touch is re-enabled only if tutorial step 501 is complete. Otherwise it stays in
		// whatever state it was in.
		IsTouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
	}

	/// <summary>
	/// The card view properties below are loaded from their proxies only when null, so an instance
	/// that is re-initialized reuses the same views.
	/// </summary>
	public CardViewFull Card
	{
		get; private set;
	}
	public CardViewFull Card2
	{
		get; private set;
	}
	public CardViewFull UpgradeResultCard
	{
		get; private set;
	}
	public CardViewFull CardUpgradeAnimationCard
	{
		get; private set;
	}
	public CardViewFull MythicUpgradeAnimationCard
	{
		get; private set;
	}
	public CardViewFull CardFusionAnimationTopCard
	{
		get; private set;
	}
	public CardViewFull CardFusionAnimationBottomCard
	{
		get; private set;
	}
	public CardViewFull CardFusionAnimationResultCard
	{
		get; private set;
	}
	/// <summary>
	/// A private working copy, not the deck manager's record. incrementCardDataLevel replaces it,
	/// and FuseCards replaces it again with the fused card when the server reports one.
	/// </summary>
	public ServiceDeckCardData cardData
	{
		get; private set;
	}
	/// <summary>
	/// Set when a fusion may have changed the deck: a confirm path was taken, the result was added
	/// to the deck, or the result lives in another deck.
	/// </summary>
	public bool needCardScrollerUpdate
	{
		get; private set;
	}
	/// <summary>
	/// Set at the start of every upgrade or fusion, even if the server request later fails.
	/// </summary>
	public bool changesMade
	{
		get; private set;
	}
	public bool isMythic
	{
		get; private set;
	}

	/// <summary>
	/// Loads any card views still missing, then copies identity and level from the deck card.
	/// Fragments are not copied here; updateUpgradeCost fills them for rarity 5 cards. Returns this
	/// so calls can be chained.
	/// </summary>
	public UpgradeCardPopup Init(int unitIndex, CardViewFull SourceCard, bool instant = false)
	{
		base.Init();
		
		if (Card == null)
		{
			Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}
	
		if (Card2 == null)
		{
			Card2 = Card2Proxy.LoadPrefab().GetComponent<CardViewFull>();
		}
	
		if (UpgradeResultCard == null)
		{
			UpgradeResultCard = UpgradeResultCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}

		if (CardUpgradeAnimationCard == null)
		{
			CardUpgradeAnimationCard = CardUpgradeAnimationCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}

		if (MythicUpgradeAnimationCard == null)
		{
			MythicUpgradeAnimationCard = MythicUpgradeAnimationCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}

		if (CardFusionAnimationTopCard == null)
		{
			CardFusionAnimationTopCard = CardFusionAnimationTopCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}
		
		if (CardFusionAnimationBottomCard == null)
		{
			CardFusionAnimationBottomCard = CardFusionAnimationBottomCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}
		
		if (CardFusionAnimationResultCard == null)
		{
			CardFusionAnimationResultCard = CardFusionAnimationResultCardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}

		ServiceDeckCardData sourceCardData = Managers.Deck.GetCard(unitIndex);
		
		// Only these five fields are copied, so later local level changes never alter the deck
		// manager's own record.
		cardData = new ServiceDeckCardData();
		cardData.CardID = sourceCardData.CardID;
		cardData.CardUID = sourceCardData.CardUID;
		cardData.UnitIndex = sourceCardData.UnitIndex;
		cardData.Level = sourceCardData.Level;
		cardData.DeckID = sourceCardData.DeckID;

		fusionCardPairData = Managers.Deck.GetFusionCardPair(cardData);
		
		sourceCard = SourceCard;
	
		upgradeCost = 0;
		instantUpgradeCost = 0;
		numFragmentsToUpgrade = 0;

		needCardScrollerUpdate = false;
		changesMade = false;
		isMythic = false;

		// These are reset on every Init because FuseCards can switch them to PopSettle and a
		// different close sound.
		PopAnimation = TPopAnimation.Custom;
		ShowSound = "UI/lanvimex_swipe";
		HideSound = "UI/lanvimex_swipe";

		// The cards start hidden; PopInAnimation reveals each one at its own point in the flow.
		Card.gameObject.SetActive(false);
		Card2.gameObject.SetActive(false);
		UpgradeResultCard.gameObject.SetActive(false);

		UIContainer.SetActive(false);

		RefreshUpgradeDisplay();

		return this;
	}
	
	/// <summary>
	/// Builds a single flow. The clone shrinks into the centre over 0.25 s from t=0, the result
	/// card bounces in over 0.45 s from t=0.15, and the fusion partner (if any) pops in over 0.25 s
	/// from t=0.15.
	/// </summary>
	public override AbstractGoTween PopInAnimation()
	{
		transform.localScale = Vector3.one;
      
		GoTweenFlow mainFlow = new GoTweenFlow();
      mainFlow.autoRemoveOnComplete = true;
      
		// Card Clone
		Go.killAllTweensWithTarget(Card.transform);

		sourceCard.gameObject.SetActive(false);

		// The source card's world x and y are kept, but z is taken from the popup's parent so the
		// clone draws at the popup's depth.
		Card.transform.position = new Vector3(sourceCard.transform.position.x, sourceCard.transform.position.y, Card.transform.parent.position.z); 
		// Converts the source card's world scale to a local scale under the parent, using only the
		// parent's x scale. For example, lossyScale 0.6 under a parent of scale 2 gives a local
		// scale of 0.3.
		Card.transform.localScale = sourceCard.transform.lossyScale / Card.transform.parent.localScale.x;
		Card.gameObject.SetActive(true);

		GoTweenChain cloneAnim = new GoTweenChain();
		cloneAnim.autoRemoveOnComplete = true;
		
		// scale down
		cloneAnim.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		// scale up to 1
		cloneAnim.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));

		cloneAnim.setOnCompleteHandler( (a) =>
		{
			UIContainer.SetActive(true);
		});

		mainFlow.insert(0f, cloneAnim);
      
      // Result Card
      Go.killAllTweensWithTarget(UpgradeResultCard.transform);
      
      // Card holds the current level and UpgradeResultCard holds the next one. At max level both
      // hold the same data, so nothing is highlighted.
      highlightChangedStats(UpgradeResultCard, Card.CardData, UpgradeResultCard.CardData);
      
		GoTweenChain resultCardAnim = new GoTweenChain();
      resultCardAnim.autoRemoveOnComplete = true;
      
		UpgradeResultCard.transform.localScale = Vector3.one * 0.5f; 
	
		// scale up bounce
		resultCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.2f, new GoTweenConfig().scale(1.5f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadInOut)));
		// scale down
		resultCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		// scale up to 1
		resultCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));

		// The result card is activated when its chain begins, so it stays invisible during its
		// 0.15 s delay.
		resultCardAnim.setOnBeginHandler( (a) =>
		{
			UpgradeResultCard.gameObject.SetActive(true);
		});

		mainFlow.insert(0.15f, resultCardAnim);
		
		// Fusion Card
		if (Managers.Card.IsFusionReady(cardData) && fusionCardPairData != null)
		{
			Messenger<ServiceDeckCardData>.Broadcast("REMOVE_CARD_FROM_INVENTORY", fusionCardPairData);
	
			Go.killAllTweensWithTarget(Card2.transform);
		
			GoTweenChain card2Anim = new GoTweenChain();
			card2Anim.autoRemoveOnComplete = true;

			Card2.transform.localScale = Vector3.one * 0.5f; 

			// scale up past 1
			card2Anim.append(new GoTween(Card2.transform, 0.15f, new GoTweenConfig().scale(1.1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
			// scale down to 1
			card2Anim.append(new GoTween(Card2.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
			
			card2Anim.setOnBeginHandler( (a) =>
			{
				Card2.gameObject.SetActive(true);
			});
			mainFlow.insert(0.15f, card2Anim);
		}
		return mainFlow;
	}

	/// <summary>
	/// Reverses the pop-in. The clone grows to 1.25, then returns to the source card's position and
	/// scale, and finally swaps visibility back to the source card.
	/// </summary>
	public override AbstractGoTween PopOutAnimation()
	{
		GoTweenFlow mainFlow = new GoTweenFlow();
      mainFlow.autoRemoveOnComplete = true;

		// Card Clone
		Go.killAllTweensWithTarget(Card.transform);
		
		GoTweenChain cloneAnim = new GoTweenChain();
		cloneAnim.autoRemoveOnComplete = true;
		
		// Target position and scale are captured when the flow is built, using the same conversion
		// as PopInAnimation.
		Vector3 cardPosition = new Vector3(sourceCard.transform.position.x, sourceCard.transform.position.y, Card.transform.parent.position.z); 
		Vector3 cardScale = sourceCard.transform.lossyScale / Card.transform.parent.localScale.x;
		cloneAnim.setOnCompleteHandler( (a) =>
		{
			sourceCard.gameObject.SetActive(true);
			Card.gameObject.SetActive(false);
		});
		cloneAnim.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1.25f).setEaseType(GoEaseType.QuadOut)));
		cloneAnim.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(cardScale).position(cardPosition).setEaseType(GoEaseType.QuadInOut)));
		
		cloneAnim.setOnBeginHandler( (a) =>
		{
			UIContainer.SetActive(false);
			Card2.gameObject.SetActive(false);
			UpgradeResultCard.gameObject.SetActive(false);

			// After a fusion this field is null, so the consumed partner is not returned to the
			// inventory.
			if (fusionCardPairData != null)
			{
				Messenger<ServiceDeckCardData>.Broadcast("ADD_CARD_TO_INVENTORY", fusionCardPairData);
			}
		});
		
      mainFlow.insert(0f, cloneAnim);

		return mainFlow;
	}

	/// <summary>
	/// Recomputes costs, then sets every card view and button from cardData. It is called after
	/// each level change, so anything it hides or moves must be valid for any level.
	/// </summary>
	private void RefreshUpgradeDisplay()
	{
		updateUpgradeCost();

		// Rarity 5 cards pay with fragments, shown as a progress bar, instead of the salvage and
		// hard-currency counters.
		if (cardData.Stats.Rarity == 5)
		{
			SalvagePointsCounter.gameObject.SetActive(false);
			HardCurrencyCounter.gameObject.SetActive(false);
			
			FragmentsProgress.gameObject.SetActive(true);
			FragmentsProgress.MaxValue = numFragmentsToUpgrade;
			FragmentsProgress.Value = cardData.Fragments;
			
			FragmentIcon.initialize(cardData.BaseCard);
			FragmentIcon.gameObject.SetActive(true);
		}
		else
		{
			SalvagePointsCounter.gameObject.SetActive(true);
			HardCurrencyCounter.gameObject.SetActive(true);

			FragmentsProgress.gameObject.SetActive(false);
			FragmentIcon.gameObject.SetActive(false);
		}

		Card.initialize(cardData, CardView.CardStatus.offScreen);
		Card2.initialize(cardData, CardView.CardStatus.offScreen);
		
		// Clamp to max level for the result card. that way it doesn't mess up the anims of a previously upgraded card
		ServiceCardData resultCardData = cardData.Level == cardData.Stats.MaxLevel ? cardData : new ServiceCardData(cardData.CardID, (cardData.Level + 1));
		UpgradeResultCard.initialize(resultCardData, CardView.CardStatus.offScreen);
		
		CardUpgradeAnimationCard.initialize(cardData, CardView.CardStatus.offScreen);
		MythicUpgradeAnimationCard.initialize(cardData, CardView.CardStatus.offScreen);
		
		CardFusionAnimationBottomCard.initialize(cardData, CardView.CardStatus.offScreen);
		CardFusionAnimationTopCard.initialize(cardData, CardView.CardStatus.offScreen);
		CardFusionAnimationResultCard.initialize(resultCardData, CardView.CardStatus.offScreen);

		// At max level no button is shown, whether or not the card is fusion-ready.
		if (cardData.Level == cardData.Stats.MaxLevel)
		{
			UpgradeButton.SetActive(false);
			InstantUpgradeButton.SetActive(false);
			FuseButton.SetActive(false);
			
			MaxLevelMessage.SetActive(true);

			UpgradeTitleText.text = LocalizationUtil.LocalizeUI(@"MAX");
		}
		else
		{
			UpgradeButton.SetActive(true);
			InstantUpgradeButton.SetActive(true);
			
			MaxLevelMessage.SetActive(false);
			
			// Fusion takes over the upgrade buttons: only Fuse is shown, with a centred label,
			// blank costs and no currency icons.
			if (Managers.Card.IsFusionReady(cardData))
			{
				UpgradeButton.SetActive(false);
				InstantUpgradeButton.SetActive(false);
				FuseButton.SetActive(true);
				
				UpgradeTitleText.text = LocalizationUtil.LocalizeUI(@"FUSION");
				
				foreach (TextMeshPro text in UpgradeButtonTexts)
				{
					// A small right margin of 0.15 is enough here because there is no cost text to
					// leave room for.
					text.textContainer.margins = new Vector4(text.textContainer.margins.x, text.textContainer.margins.y, 0.15f, text.textContainer.margins.w);
					text.alignment = TextAlignmentOptions.Center;
					text.text = LocalizationUtil.LocalizeUI(@"Fuse Cards");
				}
				foreach (TextMeshPro text in UpgradeCostTexts)
				{
					text.text = string.Empty;
				}

				foreach (Transform icon in UpgradeButtonIcons)
				{
					icon.gameObject.SetActive(false);
				}
				foreach (Transform icon in InstantUpgradeButtonIcons)
				{
					icon.gameObject.SetActive(false);
				}
			}
			else
			{
				UpgradeButton.SetActive(true);
				
				// Center button if it is mythic
				float upgradeButtonOffset = cardData.Stats.Rarity == 5 ? 0f : 1.2f;
				UpgradeButton.transform.localPosition = new Vector3(upgradeButtonOffset, UpgradeButton.transform.localPosition.y, UpgradeButton.transform.localPosition.z);
				
				InstantUpgradeButton.SetActive(cardData.Stats.Rarity != 5);
				FuseButton.SetActive(false);

				UpgradeTitleText.text = LocalizationUtil.LocalizeUI(@"UPGRADE");
				
				foreach (TextMeshPro text in UpgradeButtonTexts)
				{
					// The 1.6 right margin leaves room for the cost text. Costs of 1000 or more
					// left-align the label so the two don't overlap.
					text.textContainer.margins = new Vector4(text.textContainer.margins.x, text.textContainer.margins.y, 1.6f, text.textContainer.margins.w);
					text.alignment = upgradeCost < 1000 ? TextAlignmentOptions.Center : TextAlignmentOptions.Left;
					text.text = LocalizationUtil.LocalizeUI(@"Upgrade");
				}
				
				foreach (TextMeshPro text in UpgradeCostTexts)
				{
					text.text = upgradeCost.ToString();
					// Yellow means affordable and red means not, using the same check that
					// OnUpgradeCard applies.
					text.color = hasEnoughToUpgrade(false) ? Color.yellow : Color.red;
				}
				foreach (TextMeshPro text in InstantUpgradeCostTexts)
				{
					text.text = instantUpgradeCost.ToString();
					text.color = hasEnoughToUpgrade(true) ? Color.yellow : Color.red;
				}

				foreach (Transform icon in UpgradeButtonIcons)
				{
					icon.gameObject.SetActive(true);
					
					// The icon moves left as the cost gains digits: 1 digit → -0.3, 2 digits →
					// -0.46, 3 or more → -0.72. For example, a cost of 45 places it at -0.46.
					if (upgradeCost < 10)
					{
						icon.localPosition = new Vector3(-0.3f, icon.localPosition.y, icon.localPosition.z);
					}
					else if (upgradeCost < 100)
					{
						icon.localPosition = new Vector3(-0.46f, icon.localPosition.y, icon.localPosition.z);
					}
					else
					{
						icon.localPosition = new Vector3(-0.72f, icon.localPosition.y, icon.localPosition.z);
					}

					// Rarity 5 upgrades cost soft currency, so the soft-currency icon replaces the
					// salvage icon.
					icon.FindChild("SalvagePointsIcon").gameObject.SetActive(cardData.Stats.Rarity != 5);
					icon.FindChild("SoftCurrencyIcon").gameObject.SetActive(cardData.Stats.Rarity == 5);
				}
				foreach (Transform icon in InstantUpgradeButtonIcons)
				{
					icon.gameObject.SetActive(true);
					icon.gameObject.SetActive(true);

					if (instantUpgradeCost < 10)
					{
						icon.localPosition = new Vector3(-0.3f, icon.localPosition.y, icon.localPosition.z);
					}
					else if (instantUpgradeCost < 100)
					{
						icon.localPosition = new Vector3(-0.46f, icon.localPosition.y, icon.localPosition.z);
					}
					else
					{
						icon.localPosition = new Vector3(-0.72f, icon.localPosition.y, icon.localPosition.z);
					}

					// For rarity 5 the instant button is already hidden, but its icons are still
					// switched to match.
					icon.FindChild("HardCurrencyIcon").gameObject.SetActive(cardData.Stats.Rarity != 5);
					icon.FindChild("SoftCurrencyIcon").gameObject.SetActive(cardData.Stats.Rarity == 5);
				}
			}
		}
	}
	
	/// <summary>
	/// Clears all highlights, then marks level, attack, health and any skill whose display text
	/// differs between old and new. With pulse set, each marked field also pulses.
	/// </summary>
	private void highlightChangedStats(CardView card, ServiceCardData oldCardData, ServiceCardData newCardData, bool pulse = false)
	{
		card.unhighlightAllCardFields();
				
		List<CardView.CardField> fieldsToHighlight = new List<CardView.CardField>();
		
		if (oldCardData.Stats.Level != newCardData.Stats.Level)
		{
			fieldsToHighlight.Add(CardView.CardField.level);
		}
		if (oldCardData.Stats.Attack != newCardData.Stats.Attack)
		{
			fieldsToHighlight.Add(CardView.CardField.attack);
		}
		if (oldCardData.Stats.Health != newCardData.Stats.Health)
		{
			fieldsToHighlight.Add(CardView.CardField.health);
		}
		
		// Only the new card's skills are walked, so a skill that exists only in the old data is
		// never highlighted. Positions past the third have no field and are skipped.
		for (int i = 0; i < newCardData.Stats.Skills.Count; ++i)
		{
			string newSkillText = Managers.Card.getSkillDisplay(newCardData.CardID, newCardData.Stats.Skills[i].SkillID, newCardData.Stats.Level, true);
			
			// If the old card lacks this skill, the "noSkill" marker never equals the new text, so
			// the skill counts as changed. If the same SkillID appears more than once, the last
			// match wins.
			string oldSkillText = "noSkill";
			for (int j = 0; j < oldCardData.Stats.Skills.Count; ++j)
			{
				if (oldCardData.Stats.Skills[j].SkillID == newCardData.Stats.Skills[i].SkillID)
				{
					oldSkillText = Managers.Card.getSkillDisplay(oldCardData.CardID, oldCardData.Stats.Skills[j].SkillID, oldCardData.Stats.Level, true);
				}
			}
			if (newSkillText != oldSkillText)
			{
				switch (i+1)
				{
					case 1:
						fieldsToHighlight.Add(CardView.CardField.skill1);
						break;
					case 2:
						fieldsToHighlight.Add(CardView.CardField.skill2);
						break;
					case 3:
						fieldsToHighlight.Add(CardView.CardField.skill3);
						break;
					default:
						break;
				}
			}
		}

		for (int i = 0; i < fieldsToHighlight.Count; ++i)
		{
			card.highlightCardField(fieldsToHighlight[i]);
			if (pulse)
			{
				card.pulseCardField(fieldsToHighlight[i]);
			}
		}
	}
	
	/// <summary>
	/// Uses the same skill comparison as highlightChangedStats, but stops at the first difference.
	/// UpgradeCard uses it to choose which flash animation to play.
	/// </summary>
	private bool skillsChanged(ServiceCardData oldCardData, ServiceCardData newCardData)
	{
		bool changed = false;
		
		for (int i = 0; i < newCardData.Stats.Skills.Count; ++i)
		{
			string newSkillText = Managers.Card.getSkillDisplay(newCardData.CardID, newCardData.Stats.Skills[i].SkillID, newCardData.Stats.Level, true);
			
			string oldSkillText = "noSkill";
			for (int j = 0; j < oldCardData.Stats.Skills.Count; ++j)
			{
				if (oldCardData.Stats.Skills[j].SkillID == newCardData.Stats.Skills[i].SkillID)
				{
					oldSkillText = Managers.Card.getSkillDisplay(oldCardData.CardID, oldCardData.Stats.Skills[j].SkillID, oldCardData.Stats.Level, true);
				}
			}
			if (newSkillText != oldSkillText)
			{
				changed = true;
				break;
			}
		}
		
		return changed;
	}

	/// <summary>
	/// True if either attack or health differs; level is not considered.
	/// </summary>
	private bool attackHealthChanged(ServiceCardData oldCardData, ServiceCardData newCardData)
	{
		bool changed = false;
			
		if (oldCardData.Stats.Attack != newCardData.Stats.Attack)
		{
			changed = true;
		}
		if (oldCardData.Stats.Health != newCardData.Stats.Health)
		{
			changed = true;
		}
		
		return changed;
	}

	public void OnNormalUpgradeCard()
	{
		OnUpgradeCard(false);
	}
	
	public void OnInstantUpgradeCard()
	{
		OnUpgradeCard(true);
	}

	/// <summary>
	/// Fusion-ready cards always take the fusion path, even from the instant button. Otherwise the
	/// funds and fragment checks run first, then the one-time gem confirmation for instant
	/// upgrades. Coroutines run on Managers.Popup, so they are tied to that component rather than
	/// to this popup's GameObject.
	/// </summary>
	private void OnUpgradeCard(bool instantUpgrade)
	{
		if (Managers.Card.IsFusionReady(cardData))
		{
			if (fusionCardPairData == null)
			{
				// Example: DisplayLevel 3 with FusionLevel 2 produces "3**", which replaces {0} in
				// the message.
				string cardCode = cardData.Stats.DisplayLevel.ToString() + new string ('*', cardData.Stats.FusionLevel);
				string message = LocalizationUtil.getLocalizedString(@"Messages/Need Card Fusion Message", string.Empty);
				message = message.Replace(@"{0}", cardCode);
				Managers.Popup.Message(message, duration:4f);
			}
			else if (Managers.Deck.getNumDeckCards(Managers.Deck.CurrentDeckID) <= Managers.Deck.MinDeckCards && Managers.Deck.IsCardInDeck(cardData) && Managers.Deck.IsCardInDeck(fusionCardPairData))
			{
				// Fusing a card in deck will replace it with the fusion result.
				// if we make that card 0/0 by replacing its base card, they will be unable to play.

				// fill card replace with other cards not in deck if available
				bool hasFillerCards = Managers.Deck.getNumCardsNotInDeck(0) > 0;
				FusionConfirmPopup popup = Managers.Popup.Load<FusionConfirmPopup>().Init(hasFillerCards);
				// Both callbacks do the same work; which one is registered depends only on whether
				// filler cards exist.
				if (hasFillerCards)
				{
					popup.SetOnAutofill( () =>
					{
						needCardScrollerUpdate = true;
					
						Managers.Popup.StartCoroutine(FuseCards(true));
						popup.Hide();
					});
				}
				else
				{
					popup.SetOnFuse( () =>
					{
						needCardScrollerUpdate = true;
					
						Managers.Popup.StartCoroutine(FuseCards(true));
						popup.Hide();
					});
				}

				popup.Show();
			}
			else
			{
				Managers.Popup.StartCoroutine(FuseCards(true));
			}
		}
		else
		{
			// The fragment check always passes for rarities other than 5.
			if (!hasEnoughToUpgrade(instantUpgrade) || !hasEnoughFragmentsToUpgrade())
			{
				Managers.Popup.Message(notEnoughToUpgradeMessage(), duration:4f);
			}
			else if (instantUpgrade && !_gemsConfirmed)
			{
				RechargePopup rechargePopup = Managers.Popup.Load<RechargePopup>().Init(LocalizationUtil.LocalizeMessage(@"Are you sure you want to use gems?", @"Instant Upgrade Confirm Title"),
				                                                                     LocalizationUtil.LocalizeUI(@"Upgrade"),
				                                                                     instantUpgradeCost, () => {
					_gemsConfirmed = true;
					// Only rarity 5 upgrades wait for the server before animating.
					Managers.Popup.StartCoroutine(UpgradeCard(instantUpgrade, (cardData.Stats.Rarity == 5)));
				});

				rechargePopup.Show();
			}
			else
			{
				Managers.Popup.StartCoroutine(UpgradeCard(instantUpgrade, (cardData.Stats.Rarity == 5)));
			}
		}
	}
	
	/// <summary>
	/// Raises the local level first, then optionally waits for the server, then plays the flash and
	/// result-card animations and updates the counters. If the new level has a fusion partner, it
	/// shows that partner. Without a server wait, the request is sent only after the animation.
	/// Touch stays off until the end.
	/// </summary>
	private IEnumerator UpgradeCard(bool instantUpgrade, bool waitForServerResponse = false)
	{
		IsTouchEnabled = false;
		changesMade = true;

		isMythic = (cardData.Stats.Rarity == 5);

		if (Managers.Tutorial.IsActive)
		{
			Managers.Tutorial.EventTriggered("upgradeStarted");
		}
	
		// Increment card Data Level
		ServiceDeckCardData oldCardData = new ServiceDeckCardData(cardData.CardID, cardData.Level);
		
		int previousUpgradeCost = 0;
		
		// The cost is read before incrementCardDataLevel, so it is the price of the step being
		// taken, for example level 3→4.
		if (instantUpgrade)
		{
			previousUpgradeCost = Managers.Card.GetInstantCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, (cardData.Level + 1));
		}
		else
		{
			previousUpgradeCost = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, (cardData.Level + 1));
		}
		
		incrementCardDataLevel();
		
		// Clamp to max level for the result card. that way it doesn't mess up the anims of a previously upgraded card
		ServiceDeckCardData nextLevelCardData = cardData.Level == cardData.Stats.MaxLevel ? cardData : new ServiceDeckCardData(cardData.CardID, (cardData.Level + 1));
		// The loading popup covers the wait. A failed response only skips the achievement; the
		// local level has already been raised.
		if (waitForServerResponse)
		{
			LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.getLocalizedString(@"UI Text/Processing", @"Processing..."));
			
			// Increment Server Data too
			if (instantUpgrade)
			{
				yield return Managers.Popup.StartCoroutine(Managers.Deck.InstantUpgradeCardAndWaitForResponse(cardData.UnitIndex, (UpgradeCardResponse response) =>
				{
					if (response.Response.Result)
					{
						Managers.Achievement.recordCardUpgrade(cardData.Level);
					}
				}));
			}
			else
			{
				yield return Managers.Popup.StartCoroutine(Managers.Deck.UpgradeCardAndWaitForResponse(cardData.UnitIndex, (UpgradeCardResponse response) =>
				{
					if (response.Response.Result)
					{
						Managers.Achievement.recordCardUpgrade(cardData.Level);
					}
				}));
			}

			loading.Hide();
		}

		Managers.Audio.PlaySound((isMythic) ? @"UpgradeRecycle/sfx_throwdown_mythic_upgrade" : @"UpgradeRecycle/lanvimex_upgrade");

		// Hide Original Card
		Card.gameObject.SetActive(false);
		
		// Start Flash/Sparkle
		SkeletonAnimation upgradeAnimation = isMythic ? MythicUpgradeAnimation : CardUpgradeAnimation;
		CardViewFull upgradeAnimationCard = isMythic ? MythicUpgradeAnimationCard : CardUpgradeAnimationCard;

		upgradeAnimation.gameObject.SetActive(true);

		bool newSkills = skillsChanged(oldCardData, cardData);
		bool newAttackHealth = attackHealthChanged(oldCardData, cardData);

		// One full-card flash when both skills and attack/health changed. Otherwise the top-left
		// flash always plays, plus a bottom-left or bottom-right flash on track 1 for the part
		// that changed.
		if (newSkills && newAttackHealth)
		{
			StartCoroutine(ScreenUtil.Play(upgradeAnimation, "Card Upgrade Full"));
		}
		else
		{
			StartCoroutine(ScreenUtil.Play(upgradeAnimation, "Card Upgrade Top Left Corner"));
			
			if (newSkills)
			{
				StartCoroutine(ScreenUtil.Play(upgradeAnimation, "Card Upgrade Bottom Left Corner", 1));
			}
			if (newAttackHealth)
			{
				StartCoroutine(ScreenUtil.Play(upgradeAnimation, "Card Upgrade Bottom Right Corner", 1));
			}
		}
		
		// Result Card
		GoTweenChain upgradedCardAnim = new GoTweenChain();
		upgradedCardAnim.autoRemoveOnComplete = true;
		
		// scale down
		upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(0.75f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		
		// scale up bounce
		upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.2f, new GoTweenConfig().scale(1.5f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));

		// scale down
		upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
		
		// scale up to 1
		upgradedCardAnim.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
		
		upgradedCardAnim.play();

		// Update values
		if (cardData.Stats.Rarity == 5)
		{
			cardData.Fragments -= previousUpgradeCost;
			StartCoroutine(FragmentsProgress.ValueTo(cardData.Fragments, 1f, 0.1f));
		}
		else if (instantUpgrade)
		{
			// This popup's own deductHardCurrency handler also receives this broadcast, which is
			// how totalHardCurrency is lowered.
			Messenger<int>.Broadcast("DEDUCT_HARD_CURRENCY_FOR_CARD_UPGRADE", previousUpgradeCost);
		}
		else
		{
			totalSalvagePoints -= previousUpgradeCost;
			
			// The total was already lowered on the line above, so the handler is detached during
			// the broadcast to avoid subtracting twice. It must be re-added afterwards, or later
			// recycle deductions would be missed.
			Messenger<int>.RemoveListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
			Messenger<int>.Broadcast("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", previousUpgradeCost);
			Messenger<int>.AddListener("DEDUCT_SALVAGE_POINTS_FOR_CARD_UPGRADE", deductSalvagePoints);
			
			SalvagePointsCounter.AnimateCount(totalSalvagePoints, 0.1f);
		}

		yield return new WaitForSeconds(0.3f);

		// RefreshUpgradeDisplay now shows the new level. The animation card is highlighted
		// old→new, and the result card is highlighted new→next level.
		RefreshUpgradeDisplay();
		
		highlightChangedStats(upgradeAnimationCard, oldCardData, cardData, true);
		highlightChangedStats(UpgradeResultCard, cardData, nextLevelCardData, true); // To next level.

		// Rarity 5 cards with new skills hold the flash for 2.3 s; all others hold it for 1.3 s.
		yield return new WaitForSeconds(isMythic && newSkills ? 2.3f : 1.3f);

		Card.gameObject.SetActive(true);
		upgradeAnimation.gameObject.SetActive(false);
		upgradeAnimationCard.unhighlightAllCardFields();
		
		// The partner is looked up again because the new level may have one. If so, the partner is
		// pulled from the inventory and animated in, just as in PopInAnimation.
		fusionCardPairData = Managers.Deck.GetFusionCardPair(cardData);
		if (fusionCardPairData != null)
		{
			// next level has fusing pair
			RefreshUpgradeDisplay();

			Messenger<ServiceDeckCardData>.Broadcast("REMOVE_CARD_FROM_INVENTORY", fusionCardPairData);
		
			// Fusion card
			Go.killAllTweensWithTarget(Card2.transform);
			
			GoTweenChain card2Anim = new GoTweenChain();
			card2Anim.autoRemoveOnComplete = true;

			Card2.transform.localScale = Vector3.one * 0.5f; 

			// scale up past 1
			card2Anim.append(new GoTween(Card2.transform, 0.15f, new GoTweenConfig().scale(1.1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
			// scale down to 1
			card2Anim.append(new GoTween(Card2.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
			
			card2Anim.setOnBeginHandler( (a) =>
			{
				Card2.gameObject.SetActive(true);
			});
			card2Anim.play();
			
			// Result Card
			GoTweenChain upgradedCardAnim2 = new GoTweenChain();
			upgradedCardAnim2.autoRemoveOnComplete = true;

			upgradedCardAnim2.appendDelay(0.1f);
			// scale down
			upgradedCardAnim2.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(0.75f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
			
			// scale up bounce
			upgradedCardAnim2.append(new GoTween(UpgradeResultCard.transform, 0.2f, new GoTweenConfig().scale(1.5f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
			
			// scale down
			upgradedCardAnim2.append(new GoTween(UpgradeResultCard.transform, 0.15f, new GoTweenConfig().scale(0.9f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadIn)));
			
			// scale up to 1
			upgradedCardAnim2.append(new GoTween(UpgradeResultCard.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.QuadOut)));
			
			upgradedCardAnim2.play();

			// Matches the result chain's length: 0.1 delay + 0.1 + 0.2 + 0.15 + 0.1 = 0.65 s.
			yield return new WaitForSeconds(0.2f + 0.35f + 0.1f);
		}

		// Without a server wait, the request is sent only now and its reply arrives later. The
		// tutorial "max level" event then fires from the reply; with a server wait it fires
		// immediately.
		if (waitForServerResponse == false)
		{
			// Don't wait for server to respond, show your new card
			if (instantUpgrade)
			{
				Managers.Deck.InstantUpgradeCard(cardData.UnitIndex, (UpgradeCardResponse response) =>
				{
					if (response.Response.Result)
					{
						Managers.Achievement.recordCardUpgrade(cardData.Level);
					}

					if (Managers.Card.IsFusionReady(cardData))
					{
						Managers.Tutorial.EventTriggered("cardReachedMaxLevel");
					}
				});
			}
			else
			{
				Managers.Deck.UpgradeCard(cardData.UnitIndex, (UpgradeCardResponse response) =>
				{
					if (response.Response.Result)
					{
						Managers.Achievement.recordCardUpgrade(cardData.Level);
					}
					if (Managers.Card.IsFusionReady(cardData))
					{
						Managers.Tutorial.EventTriggered("cardReachedMaxLevel");
					}
				});
			}
		}
		else if (Managers.Card.IsFusionReady(cardData))
		{
			Managers.Tutorial.EventTriggered("cardReachedMaxLevel");
		}

		if (waitForServerResponse == false)
		{
			yield return new WaitForSeconds(1f);
		}

		IsTouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
	}
	
	/// <summary>
	/// Requires fusionCardPairData to be non-null, since its unit index is read at once. Raises the
	/// local level, optionally waits for the server, and plays the fusion animation over about 3.2
	/// s. It then swaps cardData for the fused card when the server returned its unit index.
	/// </summary>
	private IEnumerator FuseCards(bool waitForServerResponse = false)
	{
		IsTouchEnabled = false;
		changesMade = true;

		// get new card IDs
		int fusionCardID = UpgradeResultCard.CardData.CardID;
		int card1UnitIndex = cardData.UnitIndex;
		int card2UnitIndex = fusionCardPairData.UnitIndex;

		// Increment card Data Level
		ServiceDeckCardData oldCardData = new ServiceDeckCardData(cardData.CardID, cardData.Level);
		incrementCardDataLevel();
		
		// Clamp to max level for the result card. that way it doesn't mess up the anims of a previously upgraded card
		ServiceDeckCardData nextLevelCardData = cardData.Level == cardData.Stats.MaxLevel ? cardData : new ServiceDeckCardData(cardData.CardID, (cardData.Level + 1));
		
		// Increment Server Data too
		int fusionResultUnitIndex = 0;
		if (waitForServerResponse)
		{
			LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.getLocalizedString(@"UI Text/Processing", @"Processing..."));

			bool finished = false;
		
			// Increment Server Data too
			Managers.Popup.StartCoroutine(Managers.Deck.FuseCardAndWaitForResponse(fusionCardID, card1UnitIndex, card2UnitIndex, (FuseCardResponse response) =>
			{
				if (response.Response.Result)
				{
					int fusionLevel = Managers.Card.GetFusionLevel(cardData.Stats.Rarity, cardData.Level);
					Managers.Achievement.recordFusion(fusionLevel);
					fusionResultUnitIndex = response.FusedUnitIndex;
				}
				
				finished = true;
			}));
			
			// Polls once per frame rather than yielding on the request coroutine; the flag is set
			// whether or not the fusion succeeded.
			while (finished == false)
			{
				yield return null;
			}

			loading.Hide();
		}
		
		// Play animation
		Managers.Audio.PlaySound(@"UpgradeRecycle/sfx_throwdown_fusion");
		
		UIContainer.SetActive(false);
		UpgradeResultCard.gameObject.SetActive(false);
		
		Card.gameObject.SetActive(false);
		Card2.gameObject.SetActive(false);
		
		CardFusionAnimation.gameObject.SetActive(true);
		CardFusionAnimationResultCard.gameObject.SetActive(false);
		StartCoroutine(ScreenUtil.Play(CardFusionAnimation, "Card Fusion Animation Final"));
		
		// The waits below (0.64, 1.415, 0.75, 0.4 s) follow the fusion animation's timeline: the
		// source cards vanish first, then the result card appears, then the popup UI returns.
		yield return new WaitForSeconds(0.64f);
		
		CardFusionAnimationTopCard.gameObject.SetActive(false);
		CardFusionAnimationBottomCard.gameObject.SetActive(false);
		
		UpgradeResultCard.gameObject.SetActive(false);
		UpgradeResultCard.unhighlightAllCardFields();

		yield return new WaitForSeconds(1.415f);
		
		CardFusionAnimationResultCard.gameObject.SetActive(true);
		highlightChangedStats(CardFusionAnimationResultCard, cardData, nextLevelCardData, true);
		
		yield return new WaitForSeconds(0.75f);
		
		RefreshUpgradeDisplay();
		UpgradeResultCard.gameObject.SetActive(true);
		highlightChangedStats(UpgradeResultCard, cardData, nextLevelCardData, true);
		
		// Resets the fusion result view to the current data, so the next fusion starts from it.
		CardFusionAnimationResultCard.initialize(cardData, CardView.CardStatus.offScreen);
		CardFusionAnimationResultCard.unhighlightAllCardFields();

		yield return new WaitForSeconds(0.4f);
		
		Card.gameObject.SetActive(true);
		Card2.gameObject.SetActive(false);
		CardFusionAnimation.gameObject.SetActive(false);
		CardFusionAnimationTopCard.gameObject.SetActive(true);
		CardFusionAnimationBottomCard.gameObject.SetActive(true);

		UIContainer.SetActive(true);
		UpgradeResultCard.gameObject.SetActive(true);

		// In this path the reply must arrive within the following 1 s wait to update
		// fusionResultUnitIndex in time.
		if (waitForServerResponse == false)
		{
			Managers.Deck.FuseCard(fusionCardID, card1UnitIndex, card2UnitIndex, (FuseCardResponse response) =>
			{
				if (response.Response.Result)
				{
					int fusionLevel = Managers.Card.GetFusionLevel(cardData.Stats.Rarity, cardData.Level);
					Managers.Achievement.recordFusion(fusionLevel);
					fusionResultUnitIndex = response.FusedUnitIndex;
				}
			});
		}

		yield return new WaitForSeconds(1f);
		
		if (fusionResultUnitIndex != 0)
		{
			// we now know the new card form
			ServiceDeckCardData fusionResultCardData = Managers.Deck.GetCard(fusionResultUnitIndex);
			
			// If either source card was in a deck, the fused card must be in the deck too.
			// Otherwise it is added to the current deck.
			if (Managers.Deck.IsCardInDeck(cardData) || Managers.Deck.IsCardInDeck(fusionCardPairData))
			{
				if (Managers.Deck.IsCardInDeck(fusionResultCardData) == false)
				{
					fusionResultCardData = Managers.Deck.AddCardToDeck(Managers.Deck.CurrentDeckID, fusionResultCardData);
					needCardScrollerUpdate = true;
				}
			}
			
			if (cardData.DeckID != fusionResultCardData.DeckID)
			{
				//Meaning the card is no longer in the current view
				//For now change the animation to have the modal shink to the middle
				PopAnimation = TPopAnimation.PopSettle;
				HideSound = "UI/lanvimex_popup_close";

				needCardScrollerUpdate = true;
			}
				
			// From here on, the popup works on the server's fused card instead of the local copy.
			cardData = fusionResultCardData;
		}

		// Cleared so PopOutAnimation does not return the consumed partner to the inventory.
		fusionCardPairData = null;

		IsTouchEnabled = Managers.Tutorial.IsTutorialComplete(UPGRADE_TUTORIAL_2_ID);
	}
	
	/// <summary>
	/// The constructor takes only CardID and level, so the identity fields and Fragments are saved
	/// first and copied back. The level is clamped to 1..MaxLevel, so a level 5 card with MaxLevel
	/// 5 stays at 5.
	/// </summary>
	private void incrementCardDataLevel()
	{
		int fusionLevel = cardData.Level + 1;

		int cardUID = cardData.CardUID;
		int unitIndex = cardData.UnitIndex;
		int deckID = cardData.DeckID;
		int fragments = cardData.Fragments;
		
		cardData = new ServiceDeckCardData(cardData.CardID, Mathf.Max(1, Mathf.Min(fusionLevel, cardData.Stats.MaxLevel)));
		
		cardData.CardUID = cardUID;
		cardData.UnitIndex = unitIndex;
		cardData.DeckID = deckID;
		cardData.Fragments = fragments;
	}

	/// <summary>
	/// These handlers set the counter directly without animation. UpgradeCard's salvage path
	/// animates separately.
	/// </summary>
	private void addSalvagePoints(int salvagePoints)
	{
		totalSalvagePoints += salvagePoints;
		SalvagePointsCounter.count = totalSalvagePoints;
	}

	private void deductSalvagePoints(int salvagePoints)
	{
		totalSalvagePoints -= salvagePoints;
		SalvagePointsCounter.count = totalSalvagePoints;
	}
	
	private void deductHardCurrency(int hardCurrency)
	{
		totalHardCurrency -= hardCurrency;
		HardCurrencyCounter.QuantityText.text = totalHardCurrency.ToString();
	}

	/// <summary>
	/// Does nothing when cardData is null. Rarity 5 reads fragments owned from the item count for
	/// the card's CardID. Other rarities zero Fragments and set the salvage and instant costs,
	/// while rarity 5 leaves instantUpgradeCost untouched.
	/// </summary>
	private void updateUpgradeCost()
	{
		if (cardData == null)
		{
			return;
		}

		if (cardData.Stats.Rarity == 5)
		{
			cardData.Fragments = Managers.Items.GetNumItem(cardData.CardID);
			upgradeCost = Managers.Card.GetCardUpgradeSoftCurrencyCost(cardData.Stats.Rarity, cardData.Level, (cardData.Level + 1));
			numFragmentsToUpgrade = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, (cardData.Level + 1));
		}
		else
		{
			cardData.Fragments = 0;
			instantUpgradeCost = Managers.Card.GetInstantCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, (cardData.Level + 1));
			upgradeCost = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, (cardData.Level + 1));
			numFragmentsToUpgrade = 0;
		}
	}

	/// <summary>
	/// Instant upgrades compare hard currency only. A normal non-mythic upgrade needs both the
	/// player's salvage and this popup's running total to cover the cost.
	/// </summary>
	private bool hasEnoughToUpgrade(bool instantUpgrade)
	{
		if (cardData == null)
		{
			return false;
		}

		if (instantUpgrade)
		{
			return Managers.Player.HardCurrency >= instantUpgradeCost;
		}
		else if (cardData.Stats.Rarity == 5)
		{
			return Managers.Player.SoftCurrency >= upgradeCost;
		}
		else
		{
			return (Managers.Player.SalvagePoints >= upgradeCost) && totalSalvagePoints >= upgradeCost;
		}
	}

	private bool hasEnoughFragmentsToUpgrade()
	{
		if (cardData == null)
		{
			return false;
		}
		
		if (cardData.Stats.Rarity == 5)
		{
			return cardData.Fragments >= numFragmentsToUpgrade;
		}
		else
		{
			return true;
		}
	}
	
	private string notEnoughToUpgradeMessage()
	{
		if (cardData == null)
		{
			return string.Empty;
		}
		
		// When both fragments and coins are short, the fragment message is returned.
		if (cardData.Stats.Rarity == 5)
		{
			if (cardData.Fragments < numFragmentsToUpgrade)
			{
				return LocalizationUtil.LocalizeMessage(@"Not enough fragments to upgrade this card.", @"Not Enough Fragments To Upgrade Message");
			}
			else
			{
				return LocalizationUtil.LocalizeMessage(@"Not enough coins to upgrade this card.", @"Not Enough Coins To Upgrade Message");
			}
		}
		else
		{
			return LocalizationUtil.LocalizeMessage(@"Not enough Giggitywatts. Recycle some cards to get more.", @"Not Enough Salvage Message");
		}
	}
}
