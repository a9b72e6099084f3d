/*
 * Schedules local Android notifications through EtceteraAndroid from state held by other managers,
 * and cancels them again. ScheduleOnPauseNotifications first cancels everything and skips guests.
 * It then builds reminders for guild war matches, hero training, sieges, research, energy and
 * stamina according to the player's settings, and then always requests a seven-day come-back
 * reminder. ScheduleNotification and CancelNotification share PlayerPrefs state:
 * notification.<key> holds the platform ID, and notifications holds a comma-terminated list of
 * keys, so a later CancelAll, including the one at Startup, can remove what an earlier session
 * scheduled. Delays are in seconds from now.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using static DorvaDex.AbstractManagers;
using LanviMex.Data;
using LanviMex.Utils;

[AddComponentMenu("Tyrant/Managers/Notification Manager")]
public class NotificationManager : GameManager
{
	public override void Startup()
	{
		// Clears anything a previous session left pending before the manager reports Started.
		CancelAll();
		_status = TManagerStatus.Started;
	}

	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	
	/// <summary>
	/// Takes a delay in seconds. A trigger falling between 01:00 and 05:59 local time is moved to
	/// 06:00 that same day. For example, a delay that lands at 03:30 becomes 06:00, 2.5 hours
	/// later.
	/// </summary>
	private long AdjustNotificationTime(long notifTime)
	{
		if (notifTime > 0)	//Don't bother going back in time shifting if its expired.
		{
			DateTime triggetTime = System.DateTime.Now.AddSeconds(notifTime);
      		if (triggetTime.Hour >= 1 && triggetTime.Hour < 6){
      	    	// Uses the trigger's own date, so the shift stays on that day: now 22:00 plus
      	    	// 19800 seconds is 03:30 the next day, moved to 06:00, which gives a new delay of
      	    	// 28800 seconds.
      	    	triggetTime = new System.DateTime(triggetTime.Year, triggetTime.Month, triggetTime.Day, 6, 0, 0);
      			notifTime = (long) (triggetTime - System.DateTime.Now).TotalSeconds;
	    	}
		}
		return notifTime;
	}

	public void ScheduleOnPauseNotifications()
	{
		CancelAll();
        // Guests return after the cancel above, so they end up with no pending notifications.
        if (Managers.Player.Status == TPlayerStatus.Guest)
            return;
        // Holds the delay last assigned by any block below; the energy block checks it for 0 to
        // see whether an earlier block assigned one, scheduled or not.
        long mostRecent = 0;
		string tempKey = null;
		string tempTitle = null;
		string tempMessage = null;

		if (Managers.Player.GuildWarMatchNotifSetting)
		{
			if (Managers.GuildWar.GuildWarActive)
			{
				if (Managers.GuildWar.CurrentGuildWar != null)
				{
					long matchTime = Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchDuration;
					long matchStart = Managers.GuildWar.CurrentGuildWar.GuildWarData.MatchStartTime;
					// A start already in the past means the next match begins one duration later:
					// start 1000, duration 3600 and now 2000 give 4600, a delay of 2600. A start
					// beyond the war's EndTime becomes 0, which makes the delay negative and skips
					// the notification.
					matchStart = matchStart > GameTime.seconds ? matchStart : matchStart + matchTime;
					matchStart = matchStart > Managers.GuildWar.CurrentGuildWar.EndTime ? 0 : matchStart;
					long triggerTime = matchStart - GameTime.seconds;
					if (triggerTime > 0)
					{
						tempKey = "GuildWar";
						mostRecent = triggerTime;
						tempTitle = LocalizationUtil.LocalizeMessage("A Rumble Match Started!", "Rumble Match Begun Notif Title");
						tempMessage = LocalizationUtil.LocalizeMessage("A Rumble match has begun! Go battle now!", "Rumble Match Begun Notif");
						ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
					}
				}
            }
            // Hero training and siege reminders sit inside the guild-war setting check, so that
            // setting governs them too. Only the first training task's EndTime is used; a task
            // that has already ended gives a negative delay, which ScheduleNotification drops.
            var trainingTasks = Managers.HeroTraining.GetCurrentTrainingTasks();
            if (trainingTasks.Count > 0)
            {
                long triggerTime = trainingTasks[0].EndTime - GameTime.seconds;
                tempKey = "HeroSquadTrain";
                mostRecent = triggerTime;
                tempTitle = LocalizationUtil.LocalizeMessage("Hero Finished Training!", "Hero Squad Train Complete Notif Title");
                tempMessage = LocalizationUtil.LocalizeMessage("A hero has completed their training. Come back!", "Hero Squad Train Complete Notif");
                ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
            }
            if (Managers.GuildSiege.SiegeEvent != null && Managers.Guild.Guild != null)
			{
                // Only officers and leaders get the siege-start reminder, timed to ClaimEndTime.
                bool isOfficer = Managers.Guild.PlayerIsOfficer || Managers.Guild.PlayerIsLeader;
				if (isOfficer)
				{
					// A claim end already past gives a negative delay, which ScheduleNotification
					// drops.
					long triggerTime = Managers.GuildSiege.SiegeEvent.ClaimEndTime - GameTime.seconds;
					tempKey = "GuildSiegeStart";
					mostRecent = triggerTime;
					tempTitle = LocalizationUtil.LocalizeMessage("A Siege Started!", "Rumble Siege Begun Notif Title");
					tempMessage = LocalizationUtil.LocalizeMessage("A new Siege has begun! Join now!", "Rumble Siege Begun Notif");
					ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
				}

				TSiegePhase siegePhase = Managers.GuildSiege.GetSiegePhase();
				// The battle-start reminder applies only during the Matchmaking, OptIn or Prep
				// phases and only for a participating guild, timed to PrepEndTime.
				if (siegePhase == TSiegePhase.Matchmaking ||
					siegePhase == TSiegePhase.OptIn ||
					siegePhase == TSiegePhase.Prep)
				{
					if (Managers.GuildSiege.SiegeStatus != null )
					{
                        if (Managers.GuildSiege.SiegeStatus.IsParticipating)
                        {
                            long triggerTime = Managers.GuildSiege.SiegeEvent.PrepEndTime - GameTime.seconds;
                            tempKey = "GuildSiegeBattleStart";
                            mostRecent = triggerTime;
                            tempTitle = LocalizationUtil.LocalizeMessage("A Siege Battle Started!", "Rumble Siege Battle Begun Notif Title");
                            tempMessage = LocalizationUtil.LocalizeMessage("A new Siege Battle has begun! Fight now!", "Rumble Siege Battle Begun Notif");
                            ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
                        }
					}
				}
			}
		}
		if (Managers.Player.ResearchNotifSetting)
		{
			// Researched combos keyed by slot number; slots 1 and 2 are read below.
			Dictionary<int,Combo> setSlots = Managers.Combo.GetResearchedCombos();
			if (setSlots.Count > 0)
			{
				// Quiet-hour shifting is applied before the two times are compared.
				long timeLeftOne = AdjustNotificationTime(Managers.Combo.GetResearchTimeLeft(1));
				long timeLeftTwo = AdjustNotificationTime(Managers.Combo.GetResearchTimeLeft(2));
				int slot;
				if (timeLeftOne > 0 && timeLeftTwo > 0)
				{
					if (System.Math.Abs(timeLeftTwo - timeLeftOne) > 1800)	//If Time more than 30 mins apart, add seperate notification
					{
						slot = 1;
						tempKey = "Research";
						mostRecent = timeLeftOne;
						tempTitle = LocalizationUtil.LocalizeMessage("Research Complete!", "Research Complete Notif Title");
						tempMessage = LocalizationUtil.LocalizeMessage("Your {0} + {1} research is complete! Come back now to see what you've discovered!", "Research Complete Notif");
						tempMessage = string.Format(tempMessage, Managers.Card.getCardName(setSlots[slot].comboCard1ID), 
																 Managers.Card.getCardName(setSlots[slot].comboCard2ID));
						ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
						slot = 2;
						tempKey = "Research";
						mostRecent = timeLeftTwo;
						tempTitle = LocalizationUtil.LocalizeMessage("Research Complete!", "Research Complete Notif Title");
						tempMessage = LocalizationUtil.LocalizeMessage("Your {0} + {1} research is complete! Come back now to see what you've discovered!", "Research Complete Notif");
						tempMessage = string.Format(tempMessage, Managers.Card.getCardName(setSlots[slot].comboCard1ID), 
																 Managers.Card.getCardName(setSlots[slot].comboCard2ID));
						ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
					}
					else
					{
						// Within 1800 seconds of each other only the earlier slot is announced:
						// 1000 and 2500 are 1500 apart, so slot 1 is announced at 1000 seconds.
						slot = timeLeftOne < timeLeftTwo ? 1 : 2;
						tempKey = "Research";
						mostRecent = timeLeftOne < timeLeftTwo ? timeLeftOne : timeLeftTwo;
						tempTitle = LocalizationUtil.LocalizeMessage("Research Complete!", "Research Complete Notif Title");
						tempMessage = LocalizationUtil.LocalizeMessage("Your {0} + {1} research is complete! Come back now to see what you've discovered!", "Research Complete Notif");
						tempMessage = string.Format(tempMessage, Managers.Card.getCardName(setSlots[slot].comboCard1ID), 
																 Managers.Card.getCardName(setSlots[slot].comboCard2ID));
						ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
					}
				}
				else if (timeLeftOne > 0 || (timeLeftOne == 0 && Managers.Combo.GetResearchedCombo(1) != null))	//retry
				{
					slot = 1;
					tempKey = "Research";
					// Reached when the two times are not both positive. A zero time with a combo
					// still in slot 1 schedules a retry in 300 seconds; since this is an else-if
					// chain, slot 2 is not handled in the same pass.
					mostRecent = timeLeftOne > 0 ? timeLeftOne : 300;
					tempTitle = LocalizationUtil.LocalizeMessage("Research Complete!", "Research Complete Notif Title");
					tempMessage = LocalizationUtil.LocalizeMessage("Your {0} + {1} research is complete! Come back now to see what you've discovered!", "Research Complete Notif");
					tempMessage = string.Format(tempMessage, Managers.Card.getCardName(setSlots[slot].comboCard1ID), 
															 Managers.Card.getCardName(setSlots[slot].comboCard2ID));
					ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
				} 
				else if (timeLeftTwo > 0 || (timeLeftTwo == 0 && Managers.Combo.GetResearchedCombo(2) != null)) //retry
				{
					slot = 2;
					tempKey = "Research";
					// The same retry rule for slot 2, used only when slot 1 did not qualify.
					mostRecent = timeLeftTwo > 0 ? timeLeftTwo : 300;
					tempTitle = LocalizationUtil.LocalizeMessage("Research Complete!", "Research Complete Notif Title");
					tempMessage = LocalizationUtil.LocalizeMessage("Your {0} + {1} research is complete! Come back now to see what you've discovered!", "Research Complete Notif");
					tempMessage = string.Format(tempMessage, Managers.Card.getCardName(setSlots[slot].comboCard1ID), 
															 Managers.Card.getCardName(setSlots[slot].comboCard2ID));
					ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
				} 	
			}
		}

        if (Managers.Player.EnergyNotifSetting)
        {
            if (mostRecent == 0 && Managers.Player.Energy < Managers.Player.MaxEnergy) //If we do not have any messages, populate the Energy Notification
            {
                tempKey = "Energy";
                // Full recharge is the time left on the current point plus one full period for
                // each further missing point. Energy 7 of 10, 120 seconds left and a 600-second
                // period give 120 + 600 × 2 = 1320 seconds.
                mostRecent = Managers.Player.EnergyRechargeTimeLeft + (Managers.Player.EnergyRechargeTime * (Managers.Player.MaxEnergy - Managers.Player.Energy - 1));
                tempTitle = LocalizationUtil.LocalizeMessage("Energy Recharged!", "Energy Recharge Notif Title");
                tempMessage = LocalizationUtil.LocalizeMessage("Your energy is fully recharged. Come back to battle!", "Energy Recharge Notif");
                mostRecent = AdjustNotificationTime(mostRecent);
                ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
            }
        }
        // Stamina also follows the energy setting, and unlike energy it does not depend on whether
        // an earlier block assigned a delay.
        if (Managers.Player.EnergyNotifSetting)
        {
            if (Managers.Player.Stamina < Managers.Player.MaxStamina)
            {
                tempKey = "Stamina";
                mostRecent = Managers.Player.StaminaRechargeTimeLeft + (Managers.Player.StaminaRechargeTime * (Managers.Player.MaxStamina - Managers.Player.Stamina - 1));
                tempTitle = LocalizationUtil.LocalizeMessage("Stamina Recharged!", "Stamina Recharge Notif Title");
                tempMessage = LocalizationUtil.LocalizeMessage("Your stamina has recharged, {0}. Battle now to prove yourself in Arena!", "Stamina Recharge Notif");
                tempMessage = string.Format(tempMessage, Managers.Player.PlayerName);
                mostRecent = AdjustNotificationTime(mostRecent);
                ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
            }
        }

        List<string> localizedStrings = new List<string> {
            LocalizationUtil.LocalizeMessage("I promised myself I wouldn't beg, but please come back and play! Please! I love you so much...", "Come Back Notif 1"),
			LocalizationUtil.LocalizeMessage("I'm just a game, standing in front of a player, asking them to come back and play.", "Come Back Notif 2"),
			LocalizationUtil.LocalizeMessage("I noticed you haven't played Animation Throwdown in a while. What would your mother say?", "Come Back Notif 3"),
			LocalizationUtil.LocalizeMessage("Come back and play with us. Forever, and ever, and ever.", "Come Back Notif 4")
		};

        tempKey = "ComeBack";
        mostRecent = 60*60*24*7; //7 days
        tempTitle = LocalizationUtil.LocalizeMessage("Come back, please!", "Come Back Notif Title");
        // Integer Random.Range excludes the upper bound, so any of the four messages can be
        // picked.
        int length = UnityEngine.Random.Range(0, localizedStrings.Count);
        tempMessage = localizedStrings[length];
        mostRecent = AdjustNotificationTime(mostRecent);
        ScheduleNotification(tempKey, mostRecent, tempTitle, tempMessage);
    }

	public void CancelAll()
	{
		// Keys of notifications scheduled earlier, including those from a previous session.
		string[] notificationKeys = PlayerPrefs.GetString("notifications", string.Empty).Split(',');
		foreach (string key in notificationKeys)
			CancelNotification(key);
		
		// Then clears every notification on the platform, including any without a stored key.
		EtceteraAndroid.cancelAllNotifications();
	}

	public void CancelNotification(string key)
	{
		string keyID = "notification." + key;
		if (PlayerPrefs.HasKey(keyID))
		{
			int notificationId = PlayerPrefs.GetInt(keyID);
			PlayerPrefs.DeleteKey(keyID);

			string ids = PlayerPrefs.GetString("notifications", string.Empty);
			// Drops this key's entry from the comma-terminated key list.
			ids = ids.Replace(key + ",", string.Empty);
			PlayerPrefs.SetString("notifications", ids);

			EtceteraAndroid.cancelNotification(notificationId);
		}
	}

	public void ScheduleNotification(string key, long triggerTime, string title, string message) {
		if (triggerTime < 0)	//Pointless to schedule;
		     return;
		
		// A key holds at most one pending notification, so scheduling it again replaces the
		// earlier one.
		CancelNotification(key);
		
		string keyID = "notification." + key;
		int notificationID = EtceteraAndroid.scheduleNotification((long)triggerTime, title, message, null, null, "small_status", "large_status", -1);

		// The ID and key are stored only for a positive ID; otherwise nothing is recorded for
		// later cancelling.
		if (notificationID > 0)
		{
			PlayerPrefs.SetInt(keyID, notificationID);

			string ids = PlayerPrefs.GetString("notifications", string.Empty);
			ids = ids + key + ",";
			PlayerPrefs.SetString("notifications", ids);
		}
		updateBadgeNumbers();
	}

	private void updateBadgeNumbers()
	{
	}
}
