/*
 * Shows a card fragment reward with a full card view, the fragment and a progress bar toward the
 * card's next upgrade. init starts the bar at the fragment count before this reward, and
 * AnimateRoutine fills it up to the current count.
 */
using UnityEngine;
using System.Collections;

public class MythicFragmentReward : MonoBehaviour {
	public PrefabProxy CardProxy;
	public CardFragment Fragment;
	public CardViewFull Card { get; private set; }
	public tk2dUIProgressBar Progress;
	public TMPro.TextMeshPro Text;
	private ServiceCardData cardData;
	private int numFragments;

	public void init(LanviMex.Data.Card card, int quantity) {
		if (Card == null) {
			Card = CardProxy.LoadPrefab().GetComponent<CardViewFull>();
		}
		if (Text != null) {
			Text.text = "+" + quantity;
		}
		cardData = Managers.Deck.GetCardInInventory(card.ID);
		bool uncrafted = cardData == null;
		// A card missing from the inventory is shown as an uncrafted level 1 card, and its bar
		// target is the cost from level 0 to 1.
		if (uncrafted) {
			cardData = new ServiceCardData(card.ID, 1);
		}
		cardData.IsUncrafted = uncrafted;
		Card.initialize(cardData, CardView.CardStatus.offScreen);
		Fragment.initialize(card);
		if (uncrafted) {
			Progress.MaxValue = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, 0, 1);
		} else {
			Progress.MaxValue = Managers.Card.GetCardUpgradeCost(cardData.Stats.Rarity, cardData.Level, cardData.Level + 1);
		}
		numFragments = Managers.Items.GetNumItem(cardData.CardID);
		// Example: with 8 fragments owned after a reward of 3 and a cost of 10, the bar starts at
		// 5. AnimateRoutine then runs it to 8 and skips the pulse.
		Progress.Value = numFragments - quantity;
	}

	public IEnumerator AnimateRoutine() {
		yield return StartCoroutine(Progress.ValueTo(numFragments, 1f, 0.1f));
		if (Progress.Value >= Progress.MaxValue) {
			var pulse = new GoTweenChain();
			pulse.append(new GoTween(Progress.transform, 0.2f, new GoTweenConfig().scale(1.65f).setEaseType(GoEaseType.SineIn)));
			pulse.append(new GoTween(Progress.transform, 0.2f, new GoTweenConfig().scale(1.5f).setEaseType(GoEaseType.SineOut)));
			pulse.play();
			yield return new WaitForSeconds(0.4f);
		}
	}
}
