using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Wraps the Supersonic rewarded video and offerwall, applies ad rewards and sends ad analytics.
/// </summary>
public class SupersonicManager : GameManager {

	/// <summary>
	/// These values must match the case labels in RewardedVideoAdRewardedEvent, or a reward is not
	/// applied.
	/// </summary>
	public const string SS_VIDEO_AD_BOOST = "rewardedboost";
	public const string SS_VIDEO_AD_CHEST = "AdRewardCrate";
	public const string SS_VIDEO_AD_RESEARCH = "researchAd";
	private bool _rewardedVideoAvailability;
	private string _adClickContext;
	Action _callback;
	/// <summary>
	/// False until CheckRewardedVideo or an availability event sets it.
	/// </summary>
	public bool rewardedVideoAvailability { get { return _rewardedVideoAvailability; } }

	public override void Startup ()
	{
		Messenger.AddListener ("MANAGERS_BECAME_READY", OnManagersBecameReady);
		// setup the supersonic sdk
		Supersonic.Agent.start ();
		// The player's UserID must be ready when this manager starts.
		string userId =  Managers.Player.UserID.ToString();
		string appKey = "YOUR_SUPERSONIC_APP_KEY";
		if (AppInfo.DevMode)	appKey = "YOUR_SUPERSONIC_DEV_APP_KEY";

		// init the video
		Supersonic.Agent.initRewardedVideo (appKey, userId);
		Supersonic.Agent.initOfferwall (appKey, userId);

		_status = TManagerStatus.Started;
	}

	public override void Shutdown ()
	{
		Messenger.RemoveListener ("MANAGERS_BECAME_READY", OnManagersBecameReady);
		_status = TManagerStatus.Shutdown;
	}

	protected void OnManagersBecameReady()
	{
	}

	void OnApplicationPause (bool isPaused)
	{
		// Forwards Unity's pause and resume to the SDK.
		if (isPaused) {
			Supersonic.Agent.onPause ();
		} else {
			Supersonic.Agent.onResume ();
		}
	}

	/// <summary>
	/// Handlers attached here are removed in OnDisable; each += needs its matching -=, or a
	/// destroyed manager stays subscribed.
	/// </summary>
	void OnEnable()
	{
		// Rewarded video
		SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
		SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
		SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		
		//Availability Changed
		SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
		
		//Playback Events
		SupersonicEvents.onVideoStartEvent += VideoStartEvent;
		SupersonicEvents.onVideoEndEvent += VideoEndEvent;

		// Offer wall events
		SupersonicEvents.onOfferwallInitSuccessEvent += OfferwallInitSuccessEvent;
		SupersonicEvents.onOfferwallInitFailEvent += OfferwallInitFailEvent;
		SupersonicEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
		SupersonicEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
		SupersonicEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
		SupersonicEvents.onOfferwallShowFailEvent += OfferwallShowFailEvent;
		SupersonicEvents.onGetOfferwallCreditsFailEvent += GetOfferwallCreditsFailEvent;

	}
	
	void OnDisable()
	{
		// Rewarded video
		SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
		SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
		SupersonicEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
		SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
		SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
		
		//Availability Changed
		SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
		
		//Playback Events
		SupersonicEvents.onVideoStartEvent -= VideoStartEvent;
		SupersonicEvents.onVideoEndEvent -= VideoEndEvent;

		// Offer wall events
		SupersonicEvents.onOfferwallInitSuccessEvent -= OfferwallInitSuccessEvent;
		SupersonicEvents.onOfferwallInitFailEvent -= OfferwallInitFailEvent;
		SupersonicEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;
		SupersonicEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
		SupersonicEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
		SupersonicEvents.onOfferwallShowFailEvent -= OfferwallShowFailEvent;
		SupersonicEvents.onGetOfferwallCreditsFailEvent -= GetOfferwallCreditsFailEvent;
	}

	public void StartRewardVideo(string adClickContext, string placement = SS_VIDEO_AD_BOOST, Action callback = null)
	{
		// One pending callback and context; a second call before the ad closes replaces them. The
		// callback runs on close whether or not a reward was given.
		_callback = callback;
		_adClickContext = adClickContext;
		Supersonic.Agent.showRewardedVideo(placement);
		KongregateAPI.GetAPI().Analytics.AddEvent("adjust.AD_VIEWED_EVENT_TOKEN", (string)null);
		// ad_start is sent when the show is requested, before the ad opens.
		Managers.Analytics.SendBasicEvent("ad_start", new System.Collections.Generic.Dictionary<string, object>{
			{"is_optional" , true},
			{"ad_type" , "Rewarded Video"},
			{"context_of_offer", _adClickContext}
		});
	}

	public void CheckRewardedVideo()
	{
		_rewardedVideoAvailability = Supersonic.Agent.isRewardedVideoAvailable();
	}
	
	/************* RewardedVideo Delegates *************/
	
	// Invoked when initialization of the rewarded video was successful
	void RewardedVideoInitSuccessEvent()
	{
		
	}
	// Invoked when initialization of the rewarded video failed.
	// The description of the error would appear in the 'error' parameter.
	void RewardedVideoInitFailEvent(SupersonicError error)
	{
		Debug.Log("Init rewarded video error ");
	}
	// Invoked when the RewardedVideo ad view has opened.
	// Your Activity will lose focus. Please avoid performing heavy 
	// tasks till the video ad will be closed.
	void RewardedVideoAdOpenedEvent()
	{
		
	}
	// Invoked when the RewardedVideo ad view is about to be closed.
	// Your activity will now regain its focus.
	void RewardedVideoAdClosedEvent()
	{
		if (_callback != null)	_callback();
	}
	// Invoked when there is a change in the ad availability status.
	// @param - available - value will change to true when rewarded videos are available. 
	// You can then show the video by calling showRewardedVideo().
	// Value will change to false when no videos are available.
	void VideoAvailabilityChangedEvent(bool available)
	{
		_rewardedVideoAvailability = available;
	}
	// The Rewarded Video ad view has started playing
	void VideoStartEvent()
	{
		
	}
	// The Rewarded Video ad view has finished playing
	void VideoEndEvent()
	{
		
	}
	// The user completed to watch the video, 
	// and should be rewarded. 
	// The placement parameter will include the reward data. 
	// When using server-to-server callbacks, you may ignore this event and wait for the ironSource server callback.
	void RewardedVideoAdRewardedEvent(SupersonicPlacement placement)
	{
		int rewardAmount = placement.getRewardAmount();
		string rewardType = string.Empty;

		switch(placement.getPlacementName())
		{
		// reward for this ad = 1 boost level
		case "rewardedboost" :		
			// if the boost hasnt been viewed yet, record the first time stat
			if (rewardAmount > 0) Managers.Player.RecordAdBoost();
			Managers.Player.BoostLevel += rewardAmount;
			// Clamped to the number of boost rewards: with 3 entries, level 2 plus a reward of 2
			// gives 3.
			Managers.Player.BoostLevel = Math.Min(Managers.Player.BoostLevel, Managers.Player.ConfigData.BoostRewards.Count);
			int newLength = 0;
			foreach(ServiceBoostRewardData boostData in Managers.Player.ConfigData.BoostRewards)
			{
				// The last entry matching the level wins; no match leaves a duration of 0, so the
				// boost ends now.
				if (boostData.Level == Managers.Player.BoostLevel)	newLength = boostData.Duration;
			}
			Managers.Player.BoostEndTime = DateTimeToUnixTimestamp(DateTime.Now.AddSeconds(newLength));
			rewardType = (Managers.Player.BoostLevel + rewardAmount).ToString();
			break;

		// reward for this ad = reset the research timer
		case "researchAd" :
			rewardType = "research";
			break;

		// reward for this ad = instant chest (one of our daily rewards)
		case "AdRewardCrate" :
			rewardType = "chest";
			break;

		// Other placements report an empty reward type.
		default:
		break;
		}

		Managers.Analytics.SendBasicEvent("ad_end", new System.Collections.Generic.Dictionary<string, object>{
			{"reward" , rewardType},
			{"ad_type" , "Rewarded Video"},
			{"context_of_offer", _adClickContext}
		});
	}

	// Opens the offer wall
	public void OpenOfferwall()
	{
		Supersonic.Agent.showOfferwall();
	}

	// Invoked when initialization of the offer wall was successful
	void OfferwallInitSuccessEvent()
	{
		
	}
	// Invoked when initialization of the offer wall failed.
	// The description of the error would appear in the 'error' parameter.
	void OfferwallInitFailEvent(SupersonicError error)
	{
		
	}
	// Invoked when the OfferWall ad view has opened.
	// Your Activity will lose focus. Please avoid performing heavy 
	// tasks till the video ad will be closed.
	void OfferwallOpenedEvent()
	{
		
	}

	// Invoked when the OfferWall failed to show.
	void OfferwallShowFailEvent(SupersonicError error)
	{
		
	}
	/**
	 * Invoked each time the user completes an Offer.
	 *
	 * The ‘credits’ field holds the credit amount of this offer.
	 * 
	 * the ‘totalCredits’ field has the total number of credits ever credited to the user
	 */
	void OfferwallAdCreditedEvent(Dictionary<string, object> dict) {
		// Both keys must be present or the indexer throws KeyNotFoundException.
		Debug.Log("I got OfferwallAdCreditedEvent, current credits = " + dict["credits"] + "totalCredits = " + dict["totalCredits"]);
	}

	// Invoked when the method 'getOfferWallCredits' fails to retrieve
	// the user credit balance info.
	void GetOfferwallCreditsFailEvent(SupersonicError error)
	{
		
	}
	// Invoked when the OfferWall ad view closed and the user is going back to the application screen.
	void OfferwallClosedEvent()
	{
		
	}

	public static int DateTimeToUnixTimestamp(DateTime dateTime)
	{
		// Local times are converted to UTC first; the result is whole seconds truncated to int, so
		// one minute past the epoch gives 60.
		return (int)(TimeZoneInfo.ConvertTimeToUtc(dateTime) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}
}
