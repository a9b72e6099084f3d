/*
 * Tutorial popup where the player enters a name. The current name is the placeholder and the field
 * starts empty. Show pops the panel in from half scale. ConfirmAndClose enforces a minimum length,
 * stores the trimmed name, and reports "nameEntered" only after the shrink-out animation
 * completes.
 */
using System;
using UnityEngine;
using LanviMex.Utils;

public class NameInputView : MonoBehaviour
{
	public tk2dUITextInput TextInput;

	void Awake()
	{
		this.TextInput.emptyDisplayText = Managers.Player.PlayerName;
		this.TextInput.Text = String.Empty;
	}

	public void Show()
	{
        ScreenUtil.SetSortingLayer(this.gameObject, "TutorialMessage", true);

		GoTweenChain seq = new GoTweenChain ();
		seq.autoRemoveOnComplete = true;

		this.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
		seq.append ( new GoTween (this.transform, 0.1f, new GoTweenConfig ().scale (Vector3.one * 1.1f, false).setEaseType (GoEaseType.QuadIn)) );
		seq.append ( new GoTween (this.transform, 0.075f, new GoTweenConfig ().scale (Vector3.one * 1.0f, false).setEaseType (GoEaseType.QuadOut)) );
		seq.play ();
	}

	public void ConfirmAndClose(tk2dUIItem item)
	{
		// The length counts after trimming, so "  abc  " counts as 3 and is rejected, as is any
		// name under 6 characters.
		if (this.TextInput.Text.Trim().Length < 6)
		{
			MessagePopup mp = Managers.Popup.Message( LocalizationUtil.getLocalizedString("Messages/Name Min Length Message", String.Empty), null, null, 4, 2.1f );
			// Moves the popup 20 units along -z and puts it on the same sorting layer as this
			// panel, so it draws with the tutorial content.
			mp.transform.localPosition += new Vector3(0.0f, 0.0f, -20.0f);

			ScreenUtil.SetSortingLayer(mp.gameObject, "TutorialMessage", true);
			return;
		}

		Managers.Player.PlayerName = this.TextInput.Text.Trim();
		// Focus is dropped before the closing animation so the field stops taking keyboard input.
		this.TextInput.SetFocus(false);

		GoTweenChain seq = new GoTweenChain ();
		seq.autoRemoveOnComplete = true;
		seq.setOnCompleteHandler ((AbstractGoTween a) => {
            Managers.Tutorial.EventTriggered("nameEntered");
            this.gameObject.SetActive (false);
		});
		seq.append ( new GoTween (this.transform, 0.075f, new GoTweenConfig ().scale (Vector3.one * 1.1f, false).setEaseType (GoEaseType.QuadOut)) );
		seq.append ( new GoTween (this.transform, 0.1f, new GoTweenConfig ().scale (Vector3.one * 0.5f, false).setEaseType (GoEaseType.QuadIn)) );
		seq.play ();
	}
}
