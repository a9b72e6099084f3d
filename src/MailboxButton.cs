/*
 * Keeps a mailbox button's art in step with mailbox state. Start subscribes to the
 * "MAILBOX_UPDATED" message and refreshes once, OnDestroy unsubscribes, and each refresh swaps the
 * button's up and down objects between the full and empty variants.
 */
using UnityEngine;

public class MailboxButton : MonoBehaviour 
{
	/// <summary>
	/// Looked up with GetComponent on every access instead of being cached.
	/// </summary>
	private tk2dUIUpDownButton _button { get { return gameObject.GetComponent<tk2dUIUpDownButton>(); } }

	public GameObject NewItemsNotification;
	public GameObject EmptyUp;
	public GameObject EmptyDown;
	public GameObject FullUp;
	public GameObject FullDown;

	void Start () 
	{
		Messenger.AddListener("MAILBOX_UPDATED", OnMailboxUpdated);
		OnMailboxUpdated();
	}

    void OnDestroy()
    {
        Messenger.RemoveListener("MAILBOX_UPDATED", OnMailboxUpdated);
    }

	void OnMailboxUpdated()
	{
		// The button art reflects whether any unread mail exists, the notification shows new unviewed mail.
		NewItemsNotification.SetActive(Managers.Mailbox.HasNewMail);
		bool hasMail = Managers.Mailbox.HasUnreadMail;
		_button.upStateGO = hasMail ? FullUp : EmptyUp;
		_button.downStateGO = hasMail ? FullDown : EmptyDown;
		// Only the chosen up-state object is left visible, and both down-state objects start
		// hidden.
		EmptyUp.SetActive(!hasMail);
		EmptyDown.SetActive(false);
		FullUp.SetActive(hasMail);
		FullDown.SetActive(false);
	}

	void ShowMailboxPopup()
	{
		Managers.Popup.Load<MailboxPopup>(null)
			.Init()
			.Show();
	}
}
