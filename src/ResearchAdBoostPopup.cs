/*
 * Offers a rewarded video that speeds up one research slot by a configured time. Init turns
 * ResearchAdSpeedUpTime into readable text. ShowAdVideo hides the popup, plays the video, and
 * shows a thank-you message. After the player responds, it asks the server to apply the speed-up
 * and refreshes the slot.
 */
using System;
using LanviMex.Data;
using LanviMex.Utils;
using TMPro;
using UnityEngine;

public class ResearchAdBoostPopup : Popup
{
    public Animator WatchAdsIcon;
    public TextMeshPro MessageText;

    private ResearchSlot researchSlot;
    private string timeText;
    
    public override void OnShow()
    {
        WatchAdsIcon.SetBool("glow", true);
    }

    public ResearchAdBoostPopup Init(ResearchSlot slot)
    {
        base.Init();

        researchSlot = slot;
        timeText = string.Empty;

        // Days are folded into hours and zero parts are left out. For example, 5400 seconds reads
        // "1 hour 30 minutes", 90000 seconds reads "25 hours", and zero gives empty text.
        TimeSpan ts = TimeSpan.FromSeconds((double)Managers.Player.ConfigData.ResearchAdSpeedUpTime);
        
        int accHours = ts.Days * 24 + ts.Hours;
        if (accHours > 0)
        {
            string hourUnit = LocalizationUtil.LocalizeUI(accHours == 1 ? "{0} hour" : "{0} hours");
            timeText += string.Format(hourUnit, accHours);
        }

        if (ts.Minutes > 0)
        {
            string minuteUnit = LocalizationUtil.LocalizeUI(ts.Minutes == 1 ? "{0} minute" : "{0} minutes");
            if (accHours > 0)
            {
                timeText += " ";
            }
            timeText += string.Format(minuteUnit, ts.Minutes);
        }

        if (ts.Seconds > 0)
        {
            string secondUnit = LocalizationUtil.LocalizeUI(ts.Seconds == 1 ? "{0} second" : "{0} seconds");
               if (accHours > 0 || ts.Minutes > 0)
            {
                timeText += " ";
            }
                timeText += string.Format(secondUnit, ts.Seconds);
        }

        string message = LocalizationUtil.LocalizeMessage("Watch an ad to speed up this research by {x}!", "Research Ad Speed Up Message");
        message = message.Replace("{x}", timeText);

        MessageText.text = message;

        return this;
    }

    public void ShowAdVideo()
    {
        if (Managers.Supersonic.rewardedVideoAvailability)
        {
            // The handler clears itself first so that a later hide does not run it again. Music is
            // paused for the video and resumed in its completion callback.
            setOnHide(delegate {
                setOnHide(null);
                Managers.Audio.PauseMusic();

                Managers.Supersonic.StartRewardVideo("Research Screen", "researchAd", delegate
                {
                    Managers.Audio.ResumeMusic();

                    // When after watching ad:
                    string message = LocalizationUtil.LocalizeMessage("Thanks for watching! Your research has speeded up by {x}!", "Research Watched Ad Message");
                    message = message.Replace("{x}", timeText);
                    Managers.Popup.Message(message, null, delegate
                    {
                        // The loading popup covers the server call and hides when AdRushResearch
                        // answers; the slot then redraws.
                        LoadingPopup loading = Managers.Popup.Loading(LocalizationUtil.LocalizeUI("Processing...", "Processing"));

                        Managers.Combo.AdRushResearch(researchSlot.Index, delegate (AdRushResearchResponse b) {
                            loading.Hide();
                            researchSlot.Refresh();
                        });
                    });
                });
            });

            Hide();
        }
        else
        {
            // Without an available video, only a message is shown and this popup stays open.
            Managers.Popup.Message(LocalizationUtil.getLocalizedString("Messages/No Video Ad Message", string.Empty), null, null, 4f);
        }
    }
}
