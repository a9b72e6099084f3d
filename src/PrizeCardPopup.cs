/*
 * Shows a prize card: Init creates a full card view for the given card ID, moves it onto the
 * popup's layer so it follows the popup's touch layer, and places it at the origin of
 * CardContainer. It overwrites the title and message only when they are supplied, so the prefab's
 * texts remain otherwise.
 */
using TMPro;
using UnityEngine;
using LanviMex.Utils;

public class PrizeCardPopup : Popup
{		
	public Transform CardContainer;
	public TextMeshPro TitleText;
	public TextMeshPro MessageText;
	
	public PrizeCardPopup Init(int cardID, string title = null, string message = null)
	{
		base.Init();

		GameObject cardRef = CardViewFull.instantiateCard(cardID, 1);
		ScreenUtil.SetLayer(cardRef, gameObject.layer);

		cardRef.GetComponent<CardViewFull>().V2 = true;
		// Passing false keeps the card's local transform values rather than its world position,
		// and the next line then centres it in the container.
		cardRef.transform.SetParent(CardContainer, false);
		cardRef.transform.localPosition = Vector3.zero;

		if (title != null) TitleText.text = title;
		if (message != null) MessageText.text = message;

		return this;
	}

}
