/*
 * Sends a guild invite to a player whose numeric ID is typed into a text field. OnInvite parses
 * the text and shows a localized error if it is not a valid integer. Otherwise it sends the invite
 * with touch turned off until the reply arrives. On success it shows a confirmation and then calls
 * the optional callback registered through setOnInviteAction.
 */
using LanviMex;
using LanviMex.Utils;
using System;
using UnityEngine;

public class InviteToGuildPopup : Popup
{
    #region Inspector Fields
    // common guild fields
    public tk2dUITextInput PlayerIdInputField;
    #endregion

    /// <summary>
    /// Optional; gets the raw text of the input field after an invite succeeds.
    /// </summary>
    private Action<string> _OnInviteAction;

    public InviteToGuildPopup Init()
    {
        // call parent class implementation of Init()
        base.Init();
        // Clears any ID left from an earlier use of this popup.
        PlayerIdInputField.Text = string.Empty;
        return this;
    }

    public void setOnInviteAction(Action<string> callback)
    {
        this._OnInviteAction = callback;
    }

    public void OnInvite()
    {
        int playerID = 0;
        // Text that is empty, non-numeric or outside the int range fails to parse and stops the
        // invite.
        if (!int.TryParse(PlayerIdInputField.Text, out playerID))
        {
            string invalidIDMessage = LocalizationUtil.getLocalizedString("Messages/Invalid ID Message", "Invalid player ID");
            Managers.Popup.Message(invalidIDMessage);
            return;
        }

        // Blocks further taps so a second invite cannot be sent while one is in flight; touch is
        // turned back on in the callback whether or not the invite succeeded.
        this.IsTouchEnabled = false;
        Managers.Guild.SendInvite(playerID, (SendGuildInviteResponse response) =>
        {
            this.IsTouchEnabled = true;
            if (response.Response.Result)
            {
                string invitationSentMessage = LocalizationUtil.getLocalizedString("Messages/Invitation Sent Message", "Invitation sent!");
                // The callback passed to the message popup runs the invite action; a failed
                // response shows nothing here.
                Managers.Popup.Message(invitationSentMessage, null, (Popup popup) =>
                {
                    if (this._OnInviteAction != null)
                    {
                        // Passes the field's current text, not the parsed integer.
                        this._OnInviteAction(PlayerIdInputField.Text);
                    }
                });
            }
        });
    }
}
