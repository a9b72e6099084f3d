/*
 * Shows a card being crafted. Init reuses one card view loaded from the proxy, stores the card
 * data and an optional source card, and hangs a hidden rarity effect named "RarityEffect" under
 * the card. When the popup shows, the pop-in either flies the card out from the source card's
 * screen spot or pops it from half scale at the centre. OnAfterShow then sends the craft request:
 * on success a timed coroutine reveals the card, on failure the popup hides. Pop-out returns the
 * card to the source card and shows the source again.
 */
using LanviMex.Utils;
using UnityEngine;

public class CraftCardPopup : Popup
{
	public TMPro.TextMeshPro TitleText;

	//	Misc
	public PrefabProxy CardProxy;
	public CardFragment FragmentIcon;
	public Animator CraftingAnimation;
	public GameObject ContinueButton;

	public GameObject[] CardRarityPrefabs;

	private CardViewFull _sourceCard;
	private ServiceCardData _cardData;

	public CardViewFull Card { get; private set; }
	public bool cardCrafted { get; private set; }

	public CraftCardPopup Init(ServiceCardData cardData, CardViewFull SourceCard = null)
	{
		base.Init();

		// The card view is created only on the first Init and reused after that, so leftovers from
		// an earlier use, such as an old rarity effect, must be removed below.
		if (Card == null)
		{
			Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}

		_cardData = cardData;
		_sourceCard = SourceCard;

		cardCrafted = false;

		TitleText.gameObject.SetActive(false);
		ContinueButton.SetActive(false);

		// With a source card the card stays hidden here; PopInAnimation places it over the source
		// card before it is turned on.
		if (SourceCard == null)
		{
			PopAnimation = TPopAnimation.PopSettle;
			Card.gameObject.SetActive(true);
		}
		else
		{
			PopAnimation = TPopAnimation.Custom;

			ShowSound = "UI/lanvimex_swipe";
			HideSound = "UI/lanvimex_swipe";

			Card.gameObject.SetActive(false);
		}

		Card.initialize(_cardData, CardView.CardStatus.offScreen, 0);
		FragmentIcon.initialize(_cardData.BaseCard);

		// Destroy takes effect only at the end of the frame, so the old effect is first detached,
		// which keeps the FindChild calls elsewhere from finding it and leaves one effect under
		// the card.
		Transform oldRarity = Card.transform.FindChild("RarityEffect");

		if (oldRarity != null)
		{
			oldRarity.SetParent(null, false);
			Destroy(oldRarity.gameObject);
		}

		// The rarity value is used directly as an index into CardRarityPrefabs, so the array needs
		// an entry for every rarity; a null entry means that rarity has no effect.
		if (CardRarityPrefabs[_cardData.Stats.Rarity] != null)
		{
			GameObject obj = (GameObject)Instantiate(CardRarityPrefabs[_cardData.Stats.Rarity]);
			obj.name = "RarityEffect";
			obj.transform.SetParent(Card.transform, false);
			obj.transform.localPosition = new Vector3(0, 0, -0.1f);
			// The effect stays hidden until AnimateCardCrafting turns it on after the reveal.
			obj.SetActive(false);
		}

		return this;
	}

	public override AbstractGoTween PopInAnimation()
	{
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;
		// Stopping any running tween on the card keeps an unfinished pop-out from fighting this
		// pop-in.
		Go.killAllTweensWithTarget(Card.transform);

		if (_sourceCard != null)
		{
			_sourceCard.gameObject.SetActive(false);
			// Only x and y come from the source card; z is taken from the popup's container so the
			// card draws at the popup's depth. The source's world scale becomes the card's local
			// scale, which matches on screen when the parent has unit scale.
			Card.transform.position = new Vector3(_sourceCard.transform.position.x, _sourceCard.transform.position.y, Card.transform.parent.position.z);
			Card.transform.localScale = _sourceCard.transform.lossyScale;
		}
		else
		{
			Card.transform.localPosition = Vector3.zero;
			Card.transform.localScale = Vector3.one * 0.5f;
		}

		Card.gameObject.SetActive(true);

		GoTweenChain chain = new GoTweenChain();
		chain.autoRemoveOnComplete = true;
		// The card overshoots to 1.1 over 0.15 s, then settles to 1 over 0.1 s, so the pop-in
		// lasts 0.25 s and ends centred.
		chain.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(1.1f).localPosition(Vector3.zero).setEaseType(GoEaseType.BackOut)));
		chain.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1f).localPosition(Vector3.zero).setEaseType(GoEaseType.SineInOut)));
		flow.insert(0, chain);

		return flow;
	}

	public override AbstractGoTween PopOutAnimation()
	{
		GoTweenFlow flow = new GoTweenFlow();
		flow.autoRemoveOnComplete = true;
		Go.killAllTweensWithTarget(Card.transform);

		GoTweenChain chain = new GoTweenChain();
		chain.autoRemoveOnComplete = true;

		bool has_source = _sourceCard != null && _sourceCard.transform != null;
		// Without a live source card the card shrinks to half scale where it already is.
		Vector3 dest_position = has_source ? new Vector3(_sourceCard.transform.position.x, _sourceCard.transform.position.y, Card.transform.parent.position.z) : Card.transform.position;
		Vector3 dest_scale = has_source ? _sourceCard.transform.lossyScale : (Vector3.one * 0.5f);

		// When the pop-out ends, the source card is shown again and the popup's copy is hidden.
		chain.setOnCompleteHandler((AbstractGoTween a) =>
		{
			if (_sourceCard != null)
			{
				_sourceCard.gameObject.SetActive(true);
			}

			Card.gameObject.SetActive(false);
		});
		chain.append(new GoTween(Card.transform, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.SineInOut)));
		chain.append(new GoTween(Card.transform, 0.15f, new GoTweenConfig().scale(dest_scale).position(dest_position).setEaseType(GoEaseType.BackIn)));

		// Glow, rarity effect, title and button are hidden as the pop-out begins so they do not
		// shrink along with the card.
		chain.setOnBeginHandler((AbstractGoTween a) =>
		{
			Card.hideRarityGlow();

			Transform rarity = Card.transform.FindChild("RarityEffect");

			if (rarity != null)
			{
				rarity.gameObject.SetActive(false);
			}

			TitleText.gameObject.SetActive(false);
			ContinueButton.SetActive(false);
		});

		flow.insert(0, chain);

		return flow;
	}

	public override void OnAfterShow()
	{
		base.OnAfterShow();

		var crafting_popup = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));
		Managers.Deck.CraftMythic(_cardData.CardID, response =>
		{
			crafting_popup.Hide();

			// cardCrafted is set only on success, before the reveal, so a caller can tell a
			// crafted card from a failed request once the popup closes.
			if(response.Response.Result)
			{
				cardCrafted = true;
				StartCoroutine(AnimateCardCrafting());
			}
			else
			{
				Hide();
			}
		});
	}

	private System.Collections.IEnumerator AnimateCardCrafting()
	{
		// Timeline: the craft animation starts at 0 s, the fragment fades in from 1.0 s to 2.0 s,
		// the card appears at 2.2 s, the glow and fragment fade-out start at 2.35 s, and the title
		// and button return at 2.5 s. Touch stays off until then.
		IsTouchEnabled = false;

		Card.color = Color.clear;
		FragmentIcon.color = Color.clear;

		CraftingAnimation.Play("craft");
		Managers.Audio.PlaySound("UpgradeRecycle/sfx_throwdown_mythic_crafting");

		yield return new WaitForSeconds(1f);

		Go.addTween(new GoTween(FragmentIcon, 1f, new GoTweenConfig().colorProp("color", Color.white)));

		yield return new WaitForSeconds(1.2f);

		Card.color = Color.white;

		yield return new WaitForSeconds(0.15f);

		Card.isUncrafted = false;
		Card.showRarityGlow();

		Transform rarity = Card.transform.FindChild("RarityEffect");

		if (rarity != null)
		{
			rarity.gameObject.SetActive(true);
		}

		// The fragment fades out, leaving the crafted card.
		Go.addTween(new GoTween(FragmentIcon, 0.3f, new GoTweenConfig().colorProp("color", Color.clear)));

		yield return new WaitForSeconds(0.15f);

		TitleText.gameObject.SetActive(true);
		ContinueButton.SetActive(true);
		IsTouchEnabled = true;
	}
}
