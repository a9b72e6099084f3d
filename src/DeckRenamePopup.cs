/*
 * Renames a deck: Init loads the deck by ID and fills the input with its name, and OnRename sends
 * the text and closes both popups when the request returns.
 */
using UnityEngine;

public class DeckRenamePopup : Popup
{
	public tk2dUITextInput TextInput;

	private ServiceDeckData _deckData;

	public DeckRenamePopup Init(int deckID)
	{
		base.Init();

		_deckData = Managers.Deck.GetDeckByID(deckID);

		TextInput.emptyDisplayText = _deckData.Name;
		TextInput.Text = _deckData.Name;

		return this;
	}

	public void OnRename()
	{
		var popup = Managers.Popup.Loading(string.Empty, null, null, true);

		Managers.Deck.SetDeckName(_deckData.DeckID, TextInput.Text, (x) =>
		{
			popup.Hide();
			Hide();
		});
	}
}
