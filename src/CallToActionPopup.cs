/*
 * Shows a general prompt with a title, a message, one action label copied into every action text,
 * and an optional sprite or asset prefab. Init fills these in and wires the action button, so it
 * must run before the popup is used. A click on the action button calls the stored callback with
 * the popup itself and then hides it unless DontHideOnAction was set. The Kong button is always
 * switched off by Init, and ShowKongPopup broadcasts a message to show another panel and then
 * hides this one.
 */
using UnityEngine;
using System;
using TMPro;

public class CallToActionPopup : Popup {
    public tk2dUIItem ActionButton;
    public TextMeshPro Title;
    public TextMeshPro Message;

    public TextMeshPro[] ActionTexts;
    public tk2dSprite ActionImage;

    //Props
    public AssetPrefab ActionPrefab;

    //Layout
    public tk2dSlicedSprite Panel;
    public tk2dUILayout Frame;

    //Kong button
    public GameObject CancelButton;
    public GameObject KongButton;

    private Action<CallToActionPopup> _OnAction;
    private bool DontHideOnAction;

    public CallToActionPopup Init(string Title, string Message, string Action, string ImageName = null, string PrefabName = null, bool DontHideOnAction = false, bool ShowCancelButton = true) {
        base.Init();

        this.Title.text = Title;
        this.Message.text = Message;

        foreach (var textObj in this.ActionTexts) {
            textObj.text = Action;
        }

        KongButton.SetActive(false);

        // Each visual is shown only when its name is given; with neither one, the frame is
        // reshaped to a band from y -0.5 to 0.5 so that no empty image area is left.
        this.ActionImage.gameObject.SetActive(!(ImageName == null));
        this.ActionPrefab.gameObject.SetActive(!(PrefabName == null));
        if (ImageName == null && PrefabName == null) {
            this.ActionImage.gameObject.SetActive(false);
            Vector3 topRight = new Vector3(0f, 0.5f, 0f);
            Vector3 bottomLeft = new Vector3(0f, -0.5f, 0f);
            this.Frame.Reshape(topRight, bottomLeft);
        } else {
            if (ImageName != null) {
                this.ActionImage.SetSprite(ImageName);
            }
            if (PrefabName != null) {
                this.ActionPrefab.LoadAsset(PrefabName, 0, "Prefabs/", "Prefabs/LoadWheel");
            }
        }

        //Bind onAction action
        this.ActionButton.OnClick += this.OnAction;
        this.DontHideOnAction = DontHideOnAction;

        CancelButton.SetActive(ShowCancelButton);

        return this;
    }

    public void setOnAction(Action<CallToActionPopup> callback) {
        this._OnAction = callback; //cached action, can be executed on button click
    }

    /// <summary>
    /// Passes the popup to the callback so the caller can read or change it before Hide runs, and
    /// hides it only when DontHideOnAction is false.
    /// </summary>
    public void OnAction() {
        if (this._OnAction != null) {
            this._OnAction(this);
        }
        if (!this.DontHideOnAction) {
            this.Hide();
        }
    }

    public void ShowKongPopup() {
        Messenger.Broadcast("DISPLAY_KONG_PANEL");
        Hide();
    }

}
