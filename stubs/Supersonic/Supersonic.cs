// Stand-in for the Supersonic ads SDK: no ad is available unless a test calls Supersonic.Agent.TestOfferAd; an offered rewarded video then plays through on the frame loop.
using System;
using System.Collections.Generic;

namespace Supersonic
{
    public static class Agent
    {
        static bool adOffered;

        /// <summary>For tests only (nothing in the game or the boot calls it): one rewarded video becomes available.</summary>
        public static void TestOfferAd()
        {
            adOffered = true;
            NativeCallbacks.Post(() => SupersonicEvents.AvailabilityChanged(true));
        }

        public static void start() { }
        /// <summary>
        /// Neither event for the result of initialising, onRewardedVideoInitSuccessEvent or
        /// onRewardedVideoInitFailEvent, is raised in this stub, unlike the SDK, which reports that
        /// result.
        /// </summary>
        public static void initRewardedVideo(string appKey, string userId) { }
        public static void initOfferwall(string appKey, string userId) { }
        public static void onPause() { }
        public static void onResume() { }

        public static bool isRewardedVideoAvailable() { return adOffered; }

        public static void showRewardedVideo(string placementName)
        {
            if (!adOffered) return;
            adOffered = false;
            NativeCallbacks.Post(() => SupersonicEvents.PlayRewardedVideo(placementName));
        }

        /// <summary>
        /// No offerwall is ever shown here: each call fails on the next frame with an empty error.
        /// </summary>
        public static void showOfferwall() { NativeCallbacks.Post(SupersonicEvents.OfferwallShowFailed); }
    }
}

public class SupersonicError
{
}

public class SupersonicPlacement
{
    readonly string placementName;
    readonly int rewardAmount;

    internal SupersonicPlacement(string placementName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardAmount = rewardAmount;
    }

    public string getPlacementName() { return placementName; }
    public int getRewardAmount() { return rewardAmount; }
}

public static class SupersonicEvents
{
    public static event Action onRewardedVideoInitSuccessEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onVideoAvailabilityChangedEvent;
    public static event Action onVideoStartEvent;
    public static event Action onVideoEndEvent;
    public static event Action onOfferwallInitSuccessEvent;
    public static event Action<SupersonicError> onOfferwallInitFailEvent;
    public static event Action onOfferwallOpenedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action onOfferwallClosedEvent;
    public static event Action<SupersonicError> onOfferwallShowFailEvent;
    public static event Action<SupersonicError> onGetOfferwallCreditsFailEvent;

    internal static void AvailabilityChanged(bool available) { onVideoAvailabilityChangedEvent?.Invoke(available); }

    internal static void PlayRewardedVideo(string placementName)
    {
        onRewardedVideoAdOpenedEvent?.Invoke();
        onVideoStartEvent?.Invoke();
        onVideoEndEvent?.Invoke();
        // The reward amount is fixed at 1 here, unlike the SDK, which takes it from the
        // placement's settings.
        onRewardedVideoAdRewardedEvent?.Invoke(new SupersonicPlacement(placementName, 1));
        onRewardedVideoAdClosedEvent?.Invoke();
        onVideoAvailabilityChangedEvent?.Invoke(false);
    }

    internal static void OfferwallShowFailed() { onOfferwallShowFailEvent?.Invoke(new SupersonicError()); }
}
