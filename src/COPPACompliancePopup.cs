/*
 * Shows an age prompt in which each of four buttons records a fixed age, reports the tap to
 * analytics together with the origin given to Init, passes the age to an optional accept callback
 * and hides the popup. The EULA, privacy and terms buttons share one path in OnLinkAction: it
 * opens the matching page, sends an analytics event of the same shape and then calls an optional
 * link callback with the link type. Init should run before any tap so the events carry the right
 * origin; it defaults to "game_load".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using ArabicSupport;
using HutongGames.PlayMaker;

public class COPPACompliancePopup : Popup {
    public TextMeshPro MessageText;

    //Tracking Variables
    private string trackOrigin;

    //Callbacks
    private Action<int> _OnAcceptAction;
    private Action<string> _OnLinkAction;

    //Show popup
    public COPPACompliancePopup Init(string trackOrigin="game_load"){
        base.Init();
		this.trackOrigin = trackOrigin;
        return this;
    }

    //Specify what should happen on accept.
    public void setOnAcceptAction(Action<int> callback)
    {
        this._OnAcceptAction = callback; //cached action, can be executed on button click
    }

    // OnAge1  Sets the player age to 10
    public void OnAge1(){
        SetAge(10, "age-1");
    }
    // OnAge2  Sets the player age to 20
    public void OnAge2(){
        SetAge(20, "age-2");
    }
    // OnAge3  Sets the player age to 35
    public void OnAge3(){
        SetAge(35, "age-3");
    }
    // OnAge4  Sets the player age to 50
    public void OnAge4(){
        SetAge(50, "age-4");
    }
		
	/// <summary>
	/// Saves the age to PlayerPrefs and to the player manager, sends the tap event, then calls the
	/// accept callback before Hide, so the callback runs while the popup is still showing.
	/// </summary>
	private void SetAge(int age, string tracking) {
		PlayerPrefs.SetInt("user_age", age);
        Managers.Player.SetPlayerAge(age);
        Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object>()
        {
            {"nav_element_name", "age_prompt"},
            {"sub_nav_element_name", tracking},
            { "origin", trackOrigin },
            { "result", "tap" }
        });

        if (_OnAcceptAction != null){
            _OnAcceptAction(age);
        }
		Hide();
	}

    public void setOnLinkAction(Action<string> callback)
    {
        this._OnLinkAction = callback; //cached action, can be executed on button click
    }

    public void OnEULAClick()
    {
        OnLinkAction("eula");
    }

    public void OnPrivacyClick()
    {
        OnLinkAction("privacy");
    }

    public void OnTermsClick()
    {
        OnLinkAction("terms");
    }
		
	/// <summary>
	/// A type other than the three known ones opens nothing and leaves the tracking name empty, yet
	/// the analytics event and the link callback still fire.
	/// </summary>
	public void OnLinkAction(string type) {

        string link = "http://www.kongregate.com";
		string tracking = string.Empty;

        switch(type) {
            case "eula":
								tracking = "eula_link";
                link = "http://www.kongregate.com/pages/conduct";
                // Only the EULA case opens a URL directly; privacy and terms open an in-app window
                // through the platform API instead.
                Application.OpenURL (link);
                break;

            case "privacy":
								KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("privacy");
								tracking = "privacy_policy_link";
                break;

            case "terms":
								KongregateAPI.GetAPI().Mobile.OpenKongregateWindow("terms");
								tracking = "tos_link";
                break;
        }
		Managers.Analytics.SendBasicEvent("nav_actions", new Dictionary<string, object>()
		{
			{"nav_element_name", "age_prompt"},
			{"sub_nav_element_name", tracking},
            { "origin", trackOrigin },
			{ "result", "tap" }
		});
		
        if (_OnLinkAction != null){
            _OnLinkAction(type);
        }
    }
}
