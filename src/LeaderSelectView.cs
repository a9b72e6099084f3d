/*
 * Tutorial panel that lets the player pick one of the starter-pack leaders from the last
 * initialization response and sends the chosen pack to the server. Awake parks the panel offscreen
 * at x -15 and fills each leader slot from the pack at the same index. SelectLeader tracks the
 * choice by that index. ConfirmAndClose and ConfirmAndSkip both look up the pack ID through the
 * selected index, then slide the panel back out.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LanviMex.Data;
using LanviMex.Utils;

public class LeaderSelectView : MonoBehaviour
{
	public List<GameObject> Leaders;
	public GameObject OKButton;
	public GameObject SkipButton;
	public GameObject KongButton;
	public GameObject Loading;

	/// <summary>
	/// -1 means nothing is selected yet, so the first SelectLeader has nothing to recolour.
	/// </summary>
	private int selectedLeaderIndex = -1;

	void Awake()
	{
		this.transform.localPosition = new Vector3 (-15.0f, this.transform.localPosition.y, this.transform.localPosition.z);
		OKButton.SetActive (false);
		SkipButton.SetActive (false);
		Loading.SetActive (false);

		// The loop runs over Leaders.Count, so StarterPacks needs at least as many entries as
		// there are slots.
		for (int i = 0; i < Leaders.Count; i++)
		{
			ServiceStarterPackData starterPack = Managers.Initialization.LastResponse.StarterPacks[i];
            string commanderId = starterPack.CommanderId;
			Card LeaderModel = Managers.Card.GetCardByID(commanderId.ToInt());
			this.setLeaderPortrait(this.Leaders [i], LeaderModel, i);
		}
	}

	private void setLeaderPortrait(GameObject LeaderImage, Card LeaderModel, int index)
	{
		// SelectLeader parses the clicked item's name back into this index with ToInt.
		LeaderImage.name = index.ToString();

		// Expects the children Graphics/Portrait and Graphics/NameFrame/Name under each slot.
		Transform graphics = LeaderImage.transform.FindChild("Graphics");
		tk2dSprite leaderPortrait = graphics.FindChild("Portrait").GetComponent<tk2dSprite>();
		ScreenUtil.SetSprite(leaderPortrait, LeaderModel.LeaderPicture, LeaderModel.BundleID, "LeadersBosses");

        TextMeshPro nameLabel = graphics.FindChild("NameFrame").FindChild("Name").GetComponent<TextMeshPro>();
        nameLabel.SetText(LeaderModel.Name, 0f);
    }

	public void SelectLeader(tk2dUIItem item)
	{
		int leaderIndex = item.name.ToInt ();

		//deselect previously selected
		if (this.selectedLeaderIndex != -1) {
			this.Leaders [this.selectedLeaderIndex].transform.FindChild ("Graphics").
				FindChild ("Frame").GetComponent<tk2dSprite> ().SetSprite ("leaderCard_hud_frame_blue");
		}

		//select new leader
		this.selectedLeaderIndex = leaderIndex;
		// The chosen slot gets the yellow frame and the others keep blue, so only one slot is
		// highlighted at a time.
		this.Leaders[this.selectedLeaderIndex].transform.FindChild("Graphics").
			FindChild("Frame").GetComponent<tk2dSprite> ().SetSprite ("leaderCard_hud_frame_yellow");

		OKButton.SetActive (true);
		// The skip button only appears in dev mode.
		if (AppInfo.DevMode) {
			SkipButton.SetActive (true);
		}
	}

	public void Show()
	{
		// With no starter packs the step is reported done at once and the panel never appears.
		if(Managers.Initialization.LastResponse.StarterPacks == null || Managers.Initialization.LastResponse.StarterPacks.Count == 0)
		{
            Managers.Tutorial.EventTriggered("leaderSelected");
			return;
		}

        ScreenUtil.SetSortingLayer(this.gameObject, "TutorialMessage", true);

        GoTweenChain seq = new GoTweenChain ();
        // The slide sound starts 0.25s in, halfway through the slide.
        StartCoroutine(Managers.Audio.PlaySoundWithDelay ("Tutorial/lanvimex_tutorial_select_character_slide_in", false, 0.25f));

        seq.autoRemoveOnComplete = true;
		// The moves are relative: from x -15, +16 overshoots to 1, then -1 settles at 0.
		seq.append ( new GoTween (this.transform, 0.5f, new GoTweenConfig ().localPosition (new Vector3(16.0f, 0.0f, 0.0f), true).setEaseType (GoEaseType.QuadIn)) );
		seq.append ( new GoTween (this.transform, 0.1f, new GoTweenConfig ().localPosition (new Vector3(-1.0f, 0.0f, 0.0f), true).setEaseType (GoEaseType.QuadOut)) );
		seq.play ();
	}

	public void ConfirmAndClose(tk2dUIItem item)
	{
		// This flag is shared by the slide-out handler and the server callback. If the slide
		// finishes first, the loading indicator shows and the callback later hides the panel; if
		// the server answers first, the slide's completion hides it.
		bool responded = false;

		GoTweenChain seq = new GoTweenChain ();
		seq.autoRemoveOnComplete = true;
		seq.setOnCompleteHandler ((AbstractGoTween obj) => {
			if(!responded){
				Loading.SetActive(true);
				Loading.transform.localPosition = new Vector3(15f, 0.5f, -0.01f);
			}else{
				this.gameObject.SetActive (false);
			}
		});
		// Relative moves +1 then -16 take the panel from 0 back offscreen to -15.
		seq.append ( new GoTween (this.transform, 0.1f, new GoTweenConfig ().localPosition (new Vector3(1.0f, 0.0f, 0.0f), true).setEaseType (GoEaseType.QuadOut)) );
		seq.append ( new GoTween (this.transform, 0.25f, new GoTweenConfig ().localPosition (new Vector3(-16.0f, 0.0f, 0.0f), true).setEaseType (GoEaseType.QuadIn)) );
		seq.play ();

		int certainPackId = Managers.Initialization.LastResponse.StarterPacks [this.selectedLeaderIndex].PackID;

		Managers.Player.SetTutorialStarterPack( certainPackId, (SetTutorialPackResponse response) => {
			if( response.Response.Result ){

				// A successful response must also leave a deck commander; otherwise the game
				// restarts, as it does on a failed response.
				bool hasDeckCommander = ( Managers.Deck.CurrentDeckCommander != null );
				
				if (hasDeckCommander) {
					Managers.Achievement.recordLeaderChosen();
					Managers.Deck.SetStartingCommander (Managers.Deck.CurrentDeckCommander.CardID);
					if (Loading.activeSelf) {
						this.gameObject.SetActive (false);
					}
                    Loading.SetActive(false);
                    responded = true;
                    Managers.Tutorial.EventTriggered("leaderSelected");
				} else {
					Startup.RestartGame();
				}
			}else{
				Startup.RestartGame();
			}

		});
	}

	public void ShowKongPopup() {
		Messenger.Broadcast ("DISPLAY_KONG_PANEL");
	}
		
	public void ConfirmAndSkip(tk2dUIItem item)
	{
		// Sends the pack without waiting and marks the tutorial skipped. After the slide-out the
		// game restarts and the autoCompleteQuests preference is set to 1.
		int certainPackId = Managers.Initialization.LastResponse.StarterPacks [this.selectedLeaderIndex].PackID;

		Managers.Player.SetTutorialStarterPack( certainPackId, (SetTutorialPackResponse response) => {
			if (response.Response.Result) {
				Managers.Achievement.recordLeaderChosen();
			}
		});
		Managers.Player.TutorialSetting = 1;
        Managers.Player.SkipTutorial(null);

		GoTweenChain seq = new GoTweenChain ();
		seq.autoRemoveOnComplete = true;
		seq.setOnCompleteHandler ((AbstractGoTween obj) => {
			this.gameObject.SetActive (false);
			Startup.RestartGame();
			PlayerPrefs.SetInt("autoCompleteQuests", 1);
		});
		seq.append ( new GoTween (this.transform, 0.1f, new GoTweenConfig ().localPosition (new Vector3(1.0f, 0.0f, 0.0f), true).setEaseType (GoEaseType.QuadOut)) );
		seq.append ( new GoTween (this.transform, 0.25f, new GoTweenConfig ().localPosition (new Vector3(-16.0f, 0.0f, 0.0f), true).setEaseType (GoEaseType.QuadIn)) );
		seq.play ();
	}
}
