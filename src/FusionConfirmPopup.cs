/*
 * Asks the player to confirm a card fusion that would drop the deck below its minimum size. When
 * library cards are available it offers Edit Deck and Autofill; otherwise it offers Fuse and warns
 * that a free common card will fill the gap. The caller supplies the fuse and autofill actions.
 */
using UnityEngine;
using TMPro;
using LanviMex.Utils;

public class FusionConfirmPopup : Popup
{
	public GameObject EditDeckButton;
	public GameObject AutofillButton;
	public GameObject FuseButton;
	public TextMeshPro Title;
	public TextMeshPro Message;

	private bool _hasLibraryCards;
	private bool _isInEditDeck;

	private System.Action _onFuse;
	private System.Action _onAutofill;

	public FusionConfirmPopup Init(bool hasLibraryCards)
	{
		base.Init();

		_hasLibraryCards = hasLibraryCards;
		_isInEditDeck = Managers.Screen.CurrentScreen == TScreen.EditDeck;

		EditDeckButton.SetActive(_hasLibraryCards);
		AutofillButton.SetActive(_hasLibraryCards);
		FuseButton.SetActive(!_hasLibraryCards);

		// Edit Deck is pointless when the player is already on that screen, so it is hidden and
		// Autofill is centred.
		if(_isInEditDeck)
		{
			EditDeckButton.SetActive(false);
			AutofillButton.transform.localPosition = new Vector3(
				0f,
				AutofillButton.transform.localPosition.y,
				AutofillButton.transform.localPosition.z
			);
		}

		if(_hasLibraryCards)
		{
			// {x} in the localized text is replaced with the deck's minimum card count.
			string text = LocalizationUtil.getLocalizedString("Messages/Fusing Deck Limit Message", "Fusing will bring you under the required minimum limit of {x} cards for your deck.");
			text = text.Replace("{x}", Managers.Deck.MinDeckCards.ToString());
			Message.text = text;
		}
		else
		{
			string text = LocalizationUtil.getLocalizedString("Messages/Fusing Library Limit Message", "Fusing will cause your deck to have less than {x} cards. We will replace it with a free common card.");
			text = text.Replace("{x}", Managers.Deck.MinDeckCards.ToString());
			Message.text = text;
		}

		return this;
	}

	public void SetOnFuse(System.Action action)
	{
		_onFuse = action;
	}

	public void SetOnAutofill(System.Action action)
	{
		_onAutofill = action;
	}

	/// <summary>
	/// Does nothing unless SetOnFuse was called first; OnAutofillClick likewise needs
	/// SetOnAutofill.
	/// </summary>
	public void OnFuseClick()
	{
		if(_onFuse != null)
		{
			_onFuse();
		}
	}

	public void OnEditDeckClick()
	{
		Managers.Screen.NavigateTo(TScreen.EditDeck);
	}

	public void OnAutofillClick()
	{
		if(_onAutofill != null)
		{
			_onAutofill();
		}
	}
}
