/*
 * Holds the monthly and weekly login bonus data and the day just claimed for each, taken from API
 * responses, and shows the matching reward popups. ShowLoginBonus opens the monthly popup, then
 * the weekly one, then a DailyRewardsPopup summary, waiting for each to hide before the next. It
 * clears each claimed day once its popup is shown, so a later call does not show it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static DorvaDex.AbstractManagers;
using DorvaDex.Data;
using LanviMex.Utils;

public class LoginBonusManager : GameManager
{
	public ServiceLoginBonusData MonthlyLoginBonus { get; private set; }
	public ServiceLoginBonusData WeeklyLoginBonus { get; private set; }
	public long DailyBonusResetTime { get; private set; }

	public int ClaimedMonthlyDailyReward = 0;
	public ServiceRewardData ClaimedMonthlyDailyRewardData = null;
	public int ClaimedWeeklyDailyReward = 0;
	public ServiceRewardData ClaimedWeeklyDailyRewardData = null;

	public override void Startup() {
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown() {
		_status = TManagerStatus.Shutdown;
	}

	/// <summary>
	/// Each field is updated only when present, so a response without it keeps the earlier value.
	/// </summary>
	public override void OnAPIResponse(JSONObject json) {
		if (json.HasField("monthly_daily_bonus_data")) {
			MonthlyLoginBonus = new ServiceLoginBonusData(json.GetField("monthly_daily_bonus_data"));
		}
		if (json.HasField("weekly_daily_bonus_data")) {
			WeeklyLoginBonus = new ServiceLoginBonusData(json.GetField("weekly_daily_bonus_data"));
		}
		if (json.HasField("daily_bonus_reset_time")) {
			DailyBonusResetTime = json.ToJSONLong("daily_bonus_reset_time");
		}
		if (json.HasField("claimed_monthly_daily_reward")) {
			ClaimedMonthlyDailyReward = json.ToJSONInt("claimed_monthly_daily_reward");
		}
		if (json.HasField("monthly_daily_rewards")) {
			ClaimedMonthlyDailyRewardData = json.ToJSONValue<ServiceRewardData>("monthly_daily_rewards", null);
		}
		if (json.HasField("claimed_weekly_daily_reward")) {
			ClaimedWeeklyDailyReward = json.ToJSONInt("claimed_weekly_daily_reward");
		}
		if (json.HasField("weekly_daily_rewards")) {
			ClaimedWeeklyDailyRewardData = json.ToJSONValue<ServiceRewardData>("weekly_daily_rewards", null);
		}
	}

	public IEnumerator ShowLoginBonus() {
		bool wait = false;

		// Copied before the field is reset below, so the summary popup still gets the claimed day;
		// the weekly copy works the same way.
		int claimedMonthlyDailyReward = this.ClaimedMonthlyDailyReward;
		// The claimed day is 1-based: 3 selects Bonuses[2], and values outside 1 to Bonuses.Count
		// skip this popup.
		if (MonthlyLoginBonus != null && ClaimedMonthlyDailyReward > 0 && ClaimedMonthlyDailyReward <= MonthlyLoginBonus.Bonuses.Count) {
			// Show monthly reward
			wait = true;
			// When the response carried no reward data, it is built from the bonus list entry for
			// that day.
			if (ClaimedMonthlyDailyRewardData == null) {
				ClaimedMonthlyDailyRewardData = MonthlyLoginBonus.Bonuses[ClaimedMonthlyDailyReward-1].ToRewardData();
			}
			// The month name comes from the device's local clock.
			string title = LocalizationUtil.LocalizeUI("Daily Login Bonus") + " (" + FormatUtils.MonthName(System.DateTime.Now.Month) + ")";
			RewardPopup popup = Managers.Popup.Load<RewardPopup>();
			popup.Init(this.ClaimedMonthlyDailyRewardData, null, true, "UI/lanvimex_crate_open", title, true, true);
			popup.setOnHide(delegate (Popup a) {
				wait = false;
			});
			popup.Show();

			// Cleared right after Show so the same reward is not shown twice.
			this.ClaimedMonthlyDailyReward = 0;
			this.ClaimedMonthlyDailyRewardData = null;
		}

		while (wait) {
			yield return null;
		}

		int claimedWeeklyDailyReward = this.ClaimedWeeklyDailyReward;
		if ( WeeklyLoginBonus != null && ClaimedWeeklyDailyReward > 0 && ClaimedWeeklyDailyReward <= WeeklyLoginBonus.Bonuses.Count) {
			// Show weekly reward
			wait = true;
			if (ClaimedWeeklyDailyRewardData == null) {
				ClaimedWeeklyDailyRewardData = WeeklyLoginBonus.Bonuses[ClaimedWeeklyDailyReward-1].ToRewardData();
			}
			string title = LocalizationUtil.LocalizeUI("Daily Login Bonus") + " (" + LocalizationUtil.LocalizeUI("7-Day") + ")";
			RewardPopup popup = Managers.Popup.Load<RewardPopup>();
			popup.Init(this.ClaimedWeeklyDailyRewardData, null, true, "UI/lanvimex_crate_open", title, true, true);
			popup.setOnHide(delegate (Popup a) {
				wait = false;
			});
			popup.Show();
			
			ClaimedWeeklyDailyReward = 0;
			ClaimedWeeklyDailyRewardData = null;
		}

		while (wait) {
			yield return null;
		}

		// The summary opens when either day was claimed, even if that reward's own popup was
		// skipped by the range check.
		if (claimedMonthlyDailyReward > 0 || claimedWeeklyDailyReward > 0) {
			wait = true;
			DailyRewardsPopup popup = Managers.Popup.Load<DailyRewardsPopup>();
			popup.Init(claimedMonthlyDailyReward, claimedWeeklyDailyReward);
			popup.setOnHide(delegate (Popup a) {
				wait = false;
			});
			popup.Show();
		}

		while (wait) {
			yield return null;
		}
		yield break;
	}
}
