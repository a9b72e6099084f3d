/*
 * Shows a yes/no prompt whose callback is reported at most once per Init: OnYes reports true, and
 * the first Hide reached by any other route reports false.
 */
using System;
using UnityEngine;

public class ConfirmPopup : Popup
{
    public tk2dUIItem YesButton;
    public tk2dUIItem NoButton;
    public TMPro.TextMeshPro Title;
    public TMPro.TextMeshPro Message;
    
    Action<bool> _OnConfirm;

    /// <summary>
    /// Reset in Init so a reused popup reports again for its new prompt.
    /// </summary>
    bool _triggered = false;

    new public ConfirmPopup Init(string Title, string Message, Action<bool> OnConfirm)
    {
        base.Init();
        this.Title.text = Title;
        this.Message.text = Message;
        _OnConfirm = OnConfirm;
        _triggered = false;
        return this;
    }

    void OnYes()
    {
        // Set before the callback and Hide, so the overridden Hide below does not also report
        // false.
        _triggered = true;
        if( _OnConfirm != null )
        {
            _OnConfirm (true);
        }
        Hide();
    }

    public override void Hide ()
    {
        if ( !_triggered ) 
        {
            _triggered = true;  // If they closed this by any other way, do the NO option.
            if( _OnConfirm != null )
            {
                _OnConfirm (false);
            }
        }
        base.Hide();
    }
}
