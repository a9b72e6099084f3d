/*
 * Popup for watching rewarded video ads that grant boosts, with a countdown of the boost time
 * left. Init turns on one BoostReward per configured reward and hides any extra slots. OnShow
 * shows a loading state, asks the ad manager to check for a video and waits for the player's boost
 * level. When that arrives, it shows the content and starts a TimerLoop that refreshes once a
 * second. PLAYER_DATA_UPDATED messages and a finished video also refresh the display.
 */
using UnityEngine;
using System;
using System.Collections;
using DorvaDex;


public class WatchAdsPopup : Popup {
	public BoostReward[] BoostTiers;
	public TMPro.TextMeshPro TimerText;
	public GameObject Content;
	public GameObject Loading;

	private float boostTimeRemaining;
	private string _trackingContext;

	void Awake()
	{
		Messenger.AddListener("PLAYER_DATA_UPDATED", refreshDisplay);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", refreshDisplay);
	}

	public override void OnShow()
	{
		Loading.SetActive(true);
		Content.SetActive(false);
		
		
		Managers.Supersonic.CheckRewardedVideo();
		Managers.Player.GetBoostLevel((GetBoostLevelResponse response) =>
		                              {
			Loading.SetActive(false);
			Content.SetActive(true);

			refreshDisplay();
			// The loop is stopped by name before it starts, so showing the popup again leaves a
			// single loop. The string forms of StopCoroutine and StartCoroutine must be used
			// together.
			StopCoroutine("TimerLoop");
			StartCoroutine("TimerLoop");
		});
	}

	public WatchAdsPopup Init(string trackingContext) {
		base.Init();
		_trackingContext = trackingContext;

		for (int i = 0; i < BoostTiers.Length; i++)
		{
			// Slots beyond the number of configured boost rewards are hidden.
			if (Managers.Player.ConfigData.BoostRewards.Count > i)
			{
				BoostTiers[i].gameObject.SetActive(true);
				BoostTiers[i].Init(Managers.Player.ConfigData.BoostRewards[i]);
			}
			else
			{
				BoostTiers[i].gameObject.SetActive(false);
			}
		}

		return this;
	}

	public void ShowAdVideo()
	{
		if ( Managers.Supersonic.rewardedVideoAvailability )
		{
			Managers.Audio.PauseMusic();
			// After the video, music resumes, the display refreshes and PLAYER_DATA_UPDATED is
			// broadcast so other listeners update too.
			Managers.Supersonic.StartRewardVideo(_trackingContext, "rewardedboost", delegate {
				Managers.Audio.ResumeMusic();
				this.refreshDisplay();
				Messenger.Broadcast("PLAYER_DATA_UPDATED");
			});
		}
		else
		{
			Managers.Popup.Message(LanviMex.Utils.LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", string.Empty));
		}
	}

	private IEnumerator TimerLoop()
	{
		while (true)
		{
			refreshDisplay();
			
			yield return new WaitForSeconds(1.0f);
		}
	}

	private void refreshDisplay()
	{
		// The time left is the later of the boost end and the loot boost end, minus the game time,
		// and never below 0. For example, a boost ending in 120 seconds and a loot boost ending in
		// 300 seconds gives 300.
		boostTimeRemaining = Mathf.Max(Mathf.Max((float)(Managers.Player.BoostEndTime - DorvaDex.AbstractManagers.GameTime.seconds), 0.0f), (float)(Managers.Player.UserData.LootBoostEndTime - DorvaDex.AbstractManagers.GameTime.seconds));
		
		// With no active loot boost and a boost level of 0 or less, the timer reads zero whatever
		// the end times say.
		if (!Managers.Player.UserData.LootBoostActive && Managers.Player.BoostLevel <= 0)
		{
			boostTimeRemaining = 0.0f;
		}
		
		showTimeRemaining();
		
		foreach (BoostReward item in BoostTiers)
		{
			item.RefreshDisplay();
		}
	}
	
	private void showTimeRemaining()
	{
		TimeSpan timeSpan = TimeSpan.FromSeconds(boostTimeRemaining);
		// TotalHours is cast to int so that times of a day or more keep counting in hours instead
		// of wrapping.
		TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
		// Under 1 hour is red, under 4 hours yellow, otherwise white. Whole days count towards the
		// hours, so 25 hours shows as 25:00:00 and stays white.
		TimerText.color = timeSpan.TotalHours < 4 ? (timeSpan.TotalHours < 1 ? Color.red : Color.yellow) : Color.white;
	}
}
