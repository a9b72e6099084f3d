/*
 * Animates a face-down deck pile. The Cards array forms the visible stack, and TopCards are extra
 * card sprites used while more cards remain than the stack shows. Awake records each stack card's
 * starting position, and Initialize sets how many cards are shown and which card back they use.
 * The two tween methods build flows that the caller must play, and DrawCardsTween shrinks the
 * visible count as it goes.
 */
using LanviMex.Data;
using Prime31;
using System.Collections.Generic;
using UnityEngine;

public class DeckDisplay : MonoBehaviour {
    public Transform[] TopCards;
    public Transform[] Cards;

    private List<Vector3> originalCardPositions;
    private int numCardsRemaining;
    private int numVisibleCards;

    /// <summary>
    /// Must run before either tween method, because both read these positions to place and return
    /// cards.
    /// </summary>
    void Awake() {
        numVisibleCards = Cards.Length;
        originalCardPositions = new List<Vector3>();
        for (int i = 0; i < Cards.Length; i++) {
            originalCardPositions.Add(Cards[i].localPosition);
        }
    }

    public void Initialize(int numCards, int commanderTypeID) {
        numCardsRemaining = numCards;
        numVisibleCards = System.Math.Min(numCardsRemaining, Cards.Length);
        UnitType unitType = Managers.Card.GetUnitTypeByID(commanderTypeID);
        for (int i = 0; i < Cards.Length; i++) {
            // The visible cards are the last ones in the array. With five entries and three
            // visible, indices 2, 3 and 4 are active.
            Cards[i].gameObject.SetActive(Cards.Length - i <= numVisibleCards);
            Cards[i].GetComponent<tk2dSprite>().SetSprite(unitType.CardBackAsset + "1");
        }

        for (int i = 0; i < TopCards.Length; i++) {
            TopCards[i].gameObject.SetActive(false);
            TopCards[i].GetComponent<tk2dSprite>().SetSprite(unitType.CardBackAsset + "1");
        }
    }

    /// <summary>
    /// Each active card flies out to the right and back in. The first goes out about 2 units in 0.3
    /// seconds, returns just past its place in 0.2 seconds and settles in 0.1 seconds. Each later
    /// card starts at the same moment but travels 1 unit further and takes 0.04 and 0.06 seconds
    /// longer on its first two legs.
    /// </summary>
    public AbstractGoTween DeckDropInTween() {
        GoTweenFlow flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;

        float time = 0.3f;
        float delay = 2.0f;
        float delayInc = 0.2f;
        for (int i = 0; i < Cards.Length; i++) {
            if (Cards[i].gameObject.activeSelf) {
                Cards[i].localPosition = originalCardPositions[i];
                Vector3 pos = originalCardPositions[i] + new Vector3(delay + UnityEngine.Random.Range(-0.15f, 0.15f), 0, 0);
                Vector3 rot = new Vector3(0, 0, UnityEngine.Random.Range(-15f, 15f));
                GoTween tween1 = new GoTween(Cards[i], time, new GoTweenConfig().localPosition(pos).localRotation(rot).setEaseType(GoEaseType.QuadOut));
                pos = originalCardPositions[i] + new Vector3(-0.1f, 0, 0);
                GoTween tween2 = new GoTween(Cards[i], delayInc, new GoTweenConfig().localPosition(pos).localRotation(Vector3.zero).setEaseType(GoEaseType.QuadIn));
                GoTween tween3 = new GoTween(Cards[i], 0.1f, new GoTweenConfig().localPosition(originalCardPositions[i]).setEaseType(GoEaseType.QuadOut));
                flow.insert(0, tween1);
                flow.insert(time, tween2);
                flow.insert(time + delayInc, tween3);

                time += 0.04f;
                delay += 1f;
                delayInc += 0.06f;
            }
        }

        return flow;
    }

    public AbstractGoTween DrawCardsTween(int numCardsToDraw, bool forOpponent) {
        GoTweenFlow flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;
        // The flow's time scale follows the player's combat speed setting.
        flow.timeScale = (float)Managers.Player.CombatSpeedSetting;

        // Raises the visible count to at least numCardsToDraw, capped at the array length.
        numVisibleCards = Mathf.Min(Cards.Length, Mathf.Max(numVisibleCards, numCardsToDraw));

        float delay = 0;
        for (int i = 0; i < numCardsToDraw; ++i) {
            Transform card = null;
            Vector3 originalPos = Vector3.zero;
            // While the deck holds more cards than the stack shows, a TopCards sprite flies from
            // the first stack position and the stack stays intact. Otherwise the front visible
            // card itself is drawn, and the visible count drops by one.
            if (numCardsRemaining > numVisibleCards) {
                int index = i % TopCards.Length;
                card = TopCards[index];
                originalPos = originalCardPositions[0];
            }
            else {
                int index = Cards.Length - numVisibleCards;
                card = Cards[index];
                originalPos = originalCardPositions[index];
                numVisibleCards--;
            }
            Vector3 pos = originalPos + new Vector3(UnityEngine.Random.Range(0.4f, 0.5f), forOpponent ? -0.25f : 0.25f, 0);
            Vector3 rot = new Vector3(0, 0, forOpponent ? UnityEngine.Random.Range(10f, 20f) : UnityEngine.Random.Range(-10f, -20f));
            GoTween tween = new GoTween(card, 0.2f, new GoTweenConfig().localPosition(pos).localRotation(rot).setEaseType(GoEaseType.QuadInOut));
            pos = originalPos + new Vector3(-0.7f, 0, 0);
            GoTween tween2 = new GoTween(card, 0.2f, new GoTweenConfig().localPosition(pos).setEaseType(GoEaseType.QuadIn));

            GoTweenChain tweenChain = new GoTweenChain();
            tweenChain.autoRemoveOnComplete = true;
            tweenChain.append(tween);
            tweenChain.append(tween2);
            // The moving card is shown when its chain begins and hidden when it ends, so drawn
            // stack cards disappear.
            tweenChain.setOnBeginHandler((a) => {
                card.gameObject.SetActive(true);
            });

            tweenChain.setOnCompleteHandler((a) => {
                card.gameObject.SetActive(false);
            });
            flow.insert(delay, tweenChain);

            // Each draw starts 0.2 seconds after the previous one.
            delay += 0.2f;
            numCardsRemaining--;
        }

        return flow;
    }
}
