/*
 * Shows a text message on a clear background with no show or hide sound, its frame shifted
 * vertically by the given offset.
 */
using UnityEngine;
using TMPro;

public class MessagePopup : Popup
{
    public Transform Frame;
    public TextMeshPro Message;

    public MessagePopup Init(string Message, float verticalOffset = 0f)
    {
        base.Init();

        Background = Color.clear;
        ShowSound = string.Empty;
        HideSound = string.Empty;

        this.Message.text = Message;

        Frame.localPosition = new Vector3(0f, verticalOffset, 0f);

        return this;
    }
}
