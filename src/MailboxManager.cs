/*
 * Keeps the player's mail list as last received in an API response and derives new-mail and
 * unread-mail flags from it. The list is replaced only in OnAPIResponse, which broadcasts
 * MAILBOX_UPDATED whenever it changes. Each mailbox action is a Service coroutine started on this
 * component, with results returned through the caller's callback.
 */
using static DorvaDex.AbstractManagers;
using DorvaDex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MailboxManager : GameManager
{
	private List<ServiceMailData> _mails;

	public bool HasNewMail
	{
		get {
			if (_mails == null)
				return false;

			// Seconds stored when the mailbox was last marked seen; with no stored value this
			// reads 0, so any mail with a positive Time counts as new.
			int last_seen = PlayerPrefs.GetInt(key:"mailbox_time");

			return _mails.Any(x => x.Time > last_seen);
		}
		set
		{
			// Writing false marks everything up to now as seen: stored at 5000, mail timed 4990 is
			// old and mail timed 5010 is new. Writing true stores 0.
			PlayerPrefs.SetInt(key:"mailbox_time", value: value ? 0 : (int) GameTime.seconds);
		}
	}

	public bool HasUnreadMail
	{
		get {
			// Status 0 is what counts as unread here.
			return _mails != null && _mails.Any(x => x.Status == 0);
		}
	}

    public bool IsMailEnabled
    {
        get
        {
            return Managers.Player != null && Managers.Player.ConfigData != null && !Managers.Player.ConfigData.MailboxDisabled;
        }
    }

	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(JSONObject json)
	{
        if (!IsMailEnabled)
        {
            // Clears and broadcasts only once, so repeated responses while mail is disabled stay
            // quiet.
            if (_mails != null)
            {
                _mails = null;
                Messenger.Broadcast("MAILBOX_UPDATED");
            }
        }
        else if (json.HasField("user_mail"))
        {
            _mails = JSONObjectExtension_ServiceData.ToJSONList<ServiceMailData>(json, "user_mail");
            Messenger.Broadcast("MAILBOX_UPDATED");
        }
	}

	public List<ServiceMailData> GetAllMail()
	{
		// Returns a copy, so callers can change it without touching the stored list.
		return _mails != null ? new List<ServiceMailData>(_mails) : new List<ServiceMailData>();
	}

	public ServiceMailData GetMail(int mailID, int mailType)
	{
		// Needs a prior user_mail response; before one, _mails is null.
		return _mails.Find(x => x.MailID == mailID && x.Type == mailType);
	}

	public void MarkMessageRead(int mailID, int mailType, Action<MailboxResponse> callback = null)
	{
		StartCoroutine(Service.MarkMessageRead(mailID, mailType, callback));
	}

	public void DeleteMessage(int mailID, int mailType, Action<MailboxResponse> callback)
	{
		StartCoroutine(Service.DeleteMessage(mailID, mailType, callback));
	}

	public void ClaimMessageRewards(int mailID, int mailType, Action<MailboxRewardsResponse> callback)
	{
		StartCoroutine(Service.ClaimMessageRewards(mailID, mailType, callback));
	}

	public void GetMailMessages(Action<MailboxResponse> callback = null)
	{
		StartCoroutine(Service.GetMailMessages(callback));
	}
}
