/*
 * Shows the remaining loot boost time and the last configured boost tier. OnShow starts a loop
 * that refreshes the display once a second, and each player data update message refreshes it too.
 * Each refresh recomputes the remaining time, redraws the timer and tier, and shows the shop
 * button when no boost is running.
 */
using UnityEngine;

using LanviMex.Utils;

public class LootBoosterPopup : Popup
{
    public BoostReward BoostTier;

    public TMPro.TextMeshPro TimerText;

	public GameObject Content;
	public GameObject Loading;

	public GameObject GoToShopButton;

	private float boostTimeRemaining;

	private string _trackingContext;

	private void Awake()
	{
		Messenger.AddListener( "PLAYER_DATA_UPDATED", refreshDisplay );
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener( "PLAYER_DATA_UPDATED", refreshDisplay );
	}

	public override void OnShow()
    {
		Loading.SetActive( false );
		Content.SetActive( true );

		refreshDisplay();

		StopCoroutine( TimerLoop() );
		StartCoroutine( TimerLoop() );
	}

    public LootBoosterPopup Init( string trackingContext )
	{
		base.Init();

		_trackingContext = trackingContext;

		if( Managers.Player.ConfigData.BoostRewards.Count > 0 )
		{
			// Index of the last configured reward; when no rewards are configured the tier is left
			// untouched.
			var boostReward = Managers.Player.ConfigData.BoostRewards.Count-1;
			BoostTier.gameObject.SetActive( true );
			BoostTier.Init( Managers.Player.ConfigData.BoostRewards[boostReward] );
		}

		return this;
	}

	public void ShowAdVideo()
	{
		Managers.Popup.Shop(3, "loot_booster", _trackingContext).Show();
	}

	private System.Collections.IEnumerator TimerLoop()
	{
		while( true )
		{
			refreshDisplay();
			
			yield return new WaitForSeconds( 1f );
		}
	}

	private void refreshDisplay()
	{
		boostTimeRemaining = Mathf.Max( Managers.Player.UserData.LootBoostEndTime - DorvaDex.AbstractManagers.GameTime.seconds, 0f );
		// An inactive boost counts as zero time even if its end time is still ahead.
		if( Managers.Player.UserData.LootBoostActive == false )
		{
			boostTimeRemaining = 0f;
		}
		showTimeRemaining();
		BoostTier.RefreshDisplay();
		
		GoToShopButton.SetActive( boostTimeRemaining <= 0f || Managers.Player.UserData.LootBoostActive == false );
	}

	private void showTimeRemaining()
	{
		// For example, 3725 seconds becomes 01:02:05.
		var timeSpan = System.TimeSpan.FromSeconds(boostTimeRemaining);

		TimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
		// Under 1 hour red, under 4 hours yellow, otherwise white. Whole days count towards the
		// hours, so 26 hours shows as 26:00:00 and stays white.
		TimerText.color = timeSpan.TotalHours < 4 ? ( timeSpan.TotalHours < 1 ? Color.red : Color.yellow ) : Color.white;
	}
}
