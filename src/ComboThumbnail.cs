/*
 * Shows a popped-up thumbnail of a combo card over the card it came from. SetCard rebuilds the
 * thumbnail only when the shown card changes and opens it at the source card's position. Update
 * keeps it there while it is visible, and HideCard closes it. isOpen, cardData and comboUID carry
 * state between these calls.
 */
using LanviMex;
using LanviMex.Data;
using LanviMex.Utils;
using Prime31;
using UnityEngine;

public class ComboThumbnail : MonoBehaviour {
    private const float yOffset = 3.5f;

    public CardViewFull thumbnailCard;

    private ServiceCardData cardData;
    private bool isOpen;
    private int comboUID;
    private Transform activeCard;

    void Start() {
        thumbnailCard.showEffect("Prefabs/comboHighlightLoop", string.Empty, "comboLoop");
    }

    public void SetCard(ServiceComboCardData cardData, CardViewFull comboSource, Transform activeCard) {
        this.activeCard = activeCard;

        if (cardData == null) {
            HideCard();
        }
        else {
            // Reinitializes only if nothing has been shown yet or the card ID, level or source
            // card UID differs, so repeated calls for the same card keep the current view.
            if (this.cardData == null || cardData.CardID != this.cardData.CardID || comboUID != comboSource.cardUID || cardData.Level != this.cardData.Level) {
                // Read before initialize and reapplied after it, so the thumbnail stays on the
                // sorting layer it had.
                string sortingLayer = ScreenUtil.GetSortingLayer(thumbnailCard.gameObject);

                this.cardData = cardData;

                thumbnailCard.initialize(cardData, CardView.CardStatus.offScreen);
                thumbnailCard.SetCombatStatus(cardData.Status);


                comboUID = comboSource.cardUID;

                ScreenUtil.SetSortingLayer(thumbnailCard.gameObject, sortingLayer, true);
            }

            if (!isOpen) {
                transform.localScale = activeCard.transform.localScale;
                // One unit smaller in z than the source card, so the thumbnail sits in front of
                // it.
                transform.position = new Vector3(activeCard.transform.position.x,
                                                 activeCard.transform.position.y,
                                                 activeCard.transform.position.z - 1);
                thumbnailCard.gameObject.SetActive(true);
                isOpen = true;
                PopIn();
            }
        }
    }

    public void HideCard() {
        if (isOpen) {
            thumbnailCard.gameObject.SetActive(false);
            isOpen = false;
            // Clearing the UID makes the next SetCard rebuild the thumbnail, unless the source
            // card's UID is also 0.
            comboUID = 0;
            PopOut();
            transform.SetParent(null);
        }
    }

    void PopIn() {
        // Starts at 1.25 times full size and shrinks to 1 over 0.15 seconds.
        thumbnailCard.transform.localScale = 1.25f * Vector3.one;
        Go.addTween(new GoTween(thumbnailCard.transform, 0.15f, new GoTweenConfig().scale(Vector3.one).setEaseType(GoEaseType.QuadInOut)));
    }

    void PopOut() {
    }

    void Update() {
        if (activeCard != null) {
            if (thumbnailCard.gameObject.activeSelf) {
                transform.position = new Vector3(activeCard.transform.position.x,
                                                 activeCard.transform.position.y,
                                                 activeCard.transform.position.z - 1);
            }
        }
    }
}
