/*
 * Lists one challenge event with its name, image, energy bar, points display and a countdown.
 * initialize passes the event data to each child display. Update then recomputes the countdown
 * every frame, counting down to StartTime before the event starts and to EndTime after it.
 */
using System;
using LanviMex.Utils;
using static Managers;
using DorvaDex;
using static DorvaDex.AbstractManagers;
using TMPro;
using UnityEngine;

public class ChallengeEntry : MonoBehaviour
{
    public TextMeshPro NameText;
    public TextMeshPro TimerText;
    public AssetPrefab ImageAsset;
    public ChallengeEnergyBar EnergyBar;
    public EventPointsDisplay PointsDisplay;
    public NewChallengeNotification NewNotification;

    public ServiceEventData model { get; private set; }

    private bool challengeStarted;
    private long timeRemaining;
    private Action _OnTap;

    private void Update()
    {
        if (model == null)
        {
            return;
        }

        challengeStarted = GameTime.seconds > model.StartTime;
        long countdownTime = challengeStarted ? model.EndTime : model.StartTime;
        
        // The text is redrawn only when the remaining seconds change, and once timeRemaining goes
        // negative it is not updated again. For example, a StartTime of 1000 at time 900 gives 100
        // seconds with the "Starts in" prefix.
        if (timeRemaining == countdownTime - GameTime.seconds || timeRemaining < 0)
        {
            return;
        }
        
        timeRemaining = countdownTime - GameTime.seconds;
        RefreshCountdownDisplay();
    }

    private void RefreshCountdownDisplay()
    {
        if (TimerText == null)
        {
            return;
        }

        // Before the start, the localized "Starts in" text is passed as a prefix; after the start,
        // the localized "Ended" text is passed instead.
        ScreenUtil.ShowCountdown(TimerText, timeRemaining, 
            challengeStarted ? LanviMex.Utils.LocalizationUtil.LocalizeUI("Ended") : string.Empty, 
            challengeStarted ? string.Empty : LanviMex.Utils.LocalizationUtil.LocalizeUI("Starts in") + " ",
            challengeStarted, challengeStarted);
    }

    public void initialize(ServiceEventData data)
    {
        model = data;
        NameText.text = model.ChallengeData.Name;
        ImageAsset.LoadAsset(model.ImagePrefab);
        
        EnergyBar.initialize(model.ChallengeData);
        PointsDisplay.initialize(model);
        RefreshCountdownDisplay();

        NewNotification.ChallengeID = model.ChallengeData.ChallengeID;
    }

    public void SetOnTap(Action onTap)
    {
        _OnTap = onTap;
    }

    public void OnTap()
    {
        if (_OnTap != null)
        {
            _OnTap();
        }
    }
}
