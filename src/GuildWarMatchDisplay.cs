/*
 * Shows a war match between the player's guild and an opposing guild: names, ranks, badges,
 * points, a tug-of-war bar, a red sky tint and leader portraits. initialize must run first. It
 * stores the match and event data, decides whether the match has started, and fills every widget
 * for either the live layout or the searching layout. It then starts the countdown. Update only
 * ticks that countdown while the event runs, and it broadcasts UPDATE_GUILD_WAR_STATUS to ask for
 * fresh data. animatePointsChange can then move counters and bars from the values before the
 * change to the model's totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using static DorvaDex.AbstractManagers;
using LanviMex.Utils;
using LanviMex.Data;

public class GuildWarMatchDisplay : MonoBehaviour
{
	/// <summary>
	/// Added to each guild's points before the bar split is worked out, so 0 vs 0 gives an even
	/// 0.5. Small scores also stay near even: 200 vs 0 gives 1200 / 2200 ≈ 0.545.
	/// </summary>
	const int BASE_POINTS = 1000;

	public GameObject ActiveContents, InactiveContents;
	public TextMeshPro PlayerGuildNameText, PlayerGuildRankText;
	public Counter PlayerGuildPoints;
	public tk2dSprite PlayerGuildBadgeIcon;
	public tk2dUIProgressBar PlayerGuildBar;

	public TextMeshPro OpponentGuildNameText, OpponentGuildRankText;
	public Counter OpponentGuildPoints;
	public tk2dSprite OpponentGuildBadgeIcon;
	public tk2dUIProgressBar OpponentGuildBar;

	public Transform StatusBar;
	public TextMeshPro[] TimerTexts;
	public tk2dSlicedSprite SkyRedTint;
	public Fader[] BlueHighlights;
	public Fader[] RedHighlights;

	public LeaderIsland[] PlayerLeaders;
	public LeaderIsland[] OpponentLeaders;

	public GameObject Tooltip;
	public TextMeshPro TooltipNameText;
	public TextMeshPro TooltipPointsText;
	public AssetPrefab TooltipPointsIcon;

	public ServiceGuildWarMatchData model { get; private set; }
	public ServiceEventData eventModel { get; private set; }
	bool eventInProgress;
	bool matchStarted;
	/// <summary>
	/// Seconds left until the shown boundary: the match end once started, otherwise the match
	/// start.
	/// </summary>
	long timeRemaining;
	long eventTimeRemaining;
	/// <summary>
	/// GameTime seconds of the last status broadcast or of initialize.
	/// </summary>
	long lastUpdateTime;
	/// <summary>
	/// Copies of the leader lists made in initialize when updateLeaders is true; showLeaderDetails
	/// indexes them with the same index as the portrait arrays.
	/// </summary>
	List<ServiceRankLeaderboardData> playerLeadersData;
	List<ServiceRankLeaderboardData> opponentLeadersData;

	void Update()
	{
		if (model == null)
			return;

		if (!eventInProgress)
			return;

		// The countdown target depends on matchStarted, which only initialize sets, so reaching
		// zero here does not switch phase.
		long matchTime = matchStarted ? model.EndTime : model.StartTime;
		// Works only when the whole-second value has changed and both counters are still positive.
		// Once either reaches zero, ticking stops until initialize runs again.
		if (timeRemaining != matchTime - GameTime.seconds && timeRemaining > 0 && eventTimeRemaining > 0)
		{
			eventTimeRemaining = eventModel.EndTime - GameTime.seconds;
			// Clearing eventInProgress makes later frames return early at the check above.
			eventInProgress = eventTimeRemaining > 0;

			timeRemaining = matchTime - GameTime.seconds;
			RefreshCountdownDisplay();

			long secondsSinceLastUpdate = GameTime.seconds - lastUpdateTime;
			// Requests a status update at most every 300 seconds, or at once when a countdown runs
			// out. Example: last update at 1000, now 1301 gives 301 > 300, so it broadcasts and
			// resets lastUpdateTime to 1301.
			if (secondsSinceLastUpdate > 300 || timeRemaining <= 0 || eventTimeRemaining <= 0)
			{
				lastUpdateTime = GameTime.seconds;
				Messenger.Broadcast("UPDATE_GUILD_WAR_STATUS");
			}
		}
	}

	void RefreshCountdownDisplay()
	{
		// Labels chosen by phase, one for the ended or starting state and one prefix for a running
		// countdown, passed to every timer text.
		string inactiveString = matchStarted ? LocalizationUtil.LocalizeUI("Match ended.") : LocalizationUtil.LocalizeUI("Match starting...");
		string activeString = matchStarted ? LocalizationUtil.LocalizeUI("Match ends in:") + " " : LocalizationUtil.LocalizeUI("Next match in:") + " ";
		foreach(TextMeshPro countdownText in TimerTexts)
		{
			ScreenUtil.ShowCountdown(countdownText, timeRemaining, inactiveString, activeString, false, matchStarted);
		}
	}
	
	/// <summary>
	/// The point changes are subtracted from the model's kill totals, so counters and bars show the
	/// values before the latest change, ready for animatePointsChange. With updateLeaders false,
	/// the existing portraits and stored leader lists stay as they were.
	/// </summary>
	public void initialize(ServiceEventData eventData, ServiceGuildWarMatchData data, int playerPointsChange, int opponentPointsChange, bool updateLeaders)
	{
		model = data;
		eventModel = eventData;
		eventInProgress = eventModel.EndTime > GameTime.seconds;
		eventTimeRemaining = eventInProgress ? eventModel.EndTime - GameTime.seconds : 0;
		// A match counts as started only while the event still runs and its start time is past;
		// after the event ends the searching layout is shown.
		matchStarted = eventInProgress && model.StartTime < GameTime.seconds;
		lastUpdateTime = GameTime.seconds;

		// Example: 1500 kills with a playerPointsChange of 50 shows 1450, with a bar weight of
		// 2450.
		int playerPoints = model.PlayerGuildKills - playerPointsChange;
		int opponentPoints = model.OpponentGuildKills - opponentPointsChange;
		float playerBarFill = playerPoints + BASE_POINTS;
		float opponentBarFill = opponentPoints + BASE_POINTS;

		PlayerGuildNameText.text = model.PlayerGuildName;
		PlayerGuildRankText.text = model.PlayerGuildRank == 0 ? LocalizationUtil.LocalizeUI("N/A", "N/A") : ("#" + model.PlayerGuildRank);
		PlayerGuildBadgeIcon.SetSprite(Managers.Guild.GetIcon(model.PlayerGuildIcon).Name);

		if (updateLeaders)
		{
			// Portrait slots beyond the number of leaders are hidden; leaders beyond the number of
			// slots are ignored.
			playerLeadersData = new List<ServiceRankLeaderboardData>(data.PlayerLeaders);
			for(int i = 0; i < PlayerLeaders.Length; i++)
			{
				if(i < playerLeadersData.Count)
				{
					Card card = Managers.Card.GetCardByID(playerLeadersData[i].Commander.CardID);
					PlayerLeaders[i].Init(card, 1);
					// Copies the loop variable so each closure keeps its own index instead of the
					// value left when the loop ends.
					int index = i;
					PlayerLeaders[i].SetOnDown(() => { showLeaderDetails(false, index); });
					PlayerLeaders[i].SetOnUp(() => { hideLeaderDetails(); });
					PlayerLeaders[i].gameObject.SetActive(true);
				}
				else
				{
					PlayerLeaders[i].gameObject.SetActive(false);
				}
			}
		}

		if(matchStarted)
		{
			OpponentGuildNameText.text = model.OpponentGuildName;
			OpponentGuildRankText.text = model.OpponentGuildRank == 0 ? LocalizationUtil.LocalizeUI("N/A", "N/A") : ("#" + model.OpponentGuildRank);
			OpponentGuildBadgeIcon.gameObject.SetActive(true);
			OpponentGuildBadgeIcon.SetSprite(Managers.Guild.GetIcon(model.OpponentGuildIcon).Name);

			PlayerGuildPoints.gameObject.SetActive(true);
			PlayerGuildPoints.count = playerPoints;

			OpponentGuildPoints.gameObject.SetActive(true);
			OpponentGuildPoints.count = opponentPoints;

			// Player share of the total weight; the opponent gets the remainder, so the two bars
			// always sum to 1.
			PlayerGuildBar.Percent = playerBarFill / (playerBarFill + opponentBarFill);
			OpponentGuildBar.Percent = 1 - PlayerGuildBar.Percent;

			ActiveContents.SetActive(true);
			InactiveContents.SetActive(false);

			// The tint covers the opponent's share of the screen width plus a fixed 400. Example:
			// a 1000-wide screen at a 0.6 player share gives 1000 × 0.4 + 400 = 800.
			float skyRedTintWidth = Screen.width * (1 - PlayerGuildBar.Percent) + 400;
			SkyRedTint.dimensions = new Vector2(skyRedTintWidth, SkyRedTint.dimensions.y);
			foreach(Fader highlight in BlueHighlights)
			{
				// Each side's highlights fade with that side's share of the bar.
				highlight.alpha = PlayerGuildBar.Percent;
			}
			foreach(Fader highlight in RedHighlights)
			{
				highlight.alpha = OpponentGuildBar.Percent;
			}

			if (updateLeaders)
			{
				opponentLeadersData = new List<ServiceRankLeaderboardData>(data.OpponentLeaders);
				for (int i = 0; i < OpponentLeaders.Length; i++)
				{
					if (i < opponentLeadersData.Count)
					{
						Card card = Managers.Card.GetCardByID(opponentLeadersData[i].Commander.CardID);
						OpponentLeaders[i].Init(card, 1);
						int index = i;
						OpponentLeaders[i].SetOnDown(() => { showLeaderDetails(true, index); });
						OpponentLeaders[i].SetOnUp(() => { hideLeaderDetails(); });
						OpponentLeaders[i].gameObject.SetActive(true);
					}
					else
					{
						OpponentLeaders[i].gameObject.SetActive(false);
					}
				}
			}
		}
		else
		{
			// No opponent yet: a searching label, hidden points, an even bar, and hidden opponent
			// leaders. Player leaders keep what was set above.
			OpponentGuildNameText.text = LocalizationUtil.LocalizeUI("Searching...", "Searching...");
			OpponentGuildRankText.text = string.Empty;
			OpponentGuildBadgeIcon.SetSprite("guildNone");

			PlayerGuildPoints.gameObject.SetActive(false);
			PlayerGuildPoints.count = 0;

			OpponentGuildPoints.gameObject.SetActive(false);
			OpponentGuildPoints.count = 0;

			PlayerGuildBar.Percent = 0.5f;
			OpponentGuildBar.Percent = 0.5f;

			ActiveContents.SetActive(false);
			InactiveContents.SetActive(true);

			SkyRedTint.dimensions = new Vector2(400, SkyRedTint.dimensions.y);
			foreach(Fader highlight in BlueHighlights)
			{
				highlight.alpha = 0.5f;
			}
			foreach(Fader highlight in RedHighlights)
			{
				highlight.alpha = 0;
			}
			foreach(LeaderIsland leader in OpponentLeaders)
			{
				leader.gameObject.SetActive(false);
			}
		}

		// Seeds timeRemaining so Update reacts only once the second changes, and shows the
		// countdown right away.
		long endTime = matchStarted ? model.EndTime : model.StartTime;
		timeRemaining = endTime - GameTime.seconds;
		RefreshCountdownDisplay();

		Tooltip.SetActive(false);

		// Without a points asset, the tooltip icon keeps whatever it showed before.
		if (eventData.PointsAsset != null)
		{
			TooltipPointsIcon.LoadAsset(eventData.PointsAsset);
		}
	}

	/// <summary>
	/// Meant to run as a coroutine after initialize was given the same point changes. Counters
	/// animate from their shown values by the changes, while the bars head for the split from the
	/// model's current totals.
	/// </summary>
	public IEnumerator animatePointsChange(int playerPointsChange, int opponentPointsChange)
	{
		yield return new WaitForSeconds(0.5f);

		PlayerGuildPoints.AnimateCount(PlayerGuildPoints.count + playerPointsChange, 0.1f);
		OpponentGuildPoints.AnimateCount(OpponentGuildPoints.count + opponentPointsChange, 0.1f);

		// Pulses the status bar: scales up over 0.1s, waits, then scales back to 1 over 0.2s.
		Go.addTween(new GoTween(StatusBar, 0.1f, new GoTweenConfig().scale(1.1f).setEaseType(GoEaseType.QuadIn)));
		yield return new WaitForSeconds(0.1f);
		Go.addTween(new GoTween(StatusBar, 0.2f, new GoTweenConfig().scale(1).setEaseType(GoEaseType.QuadOut)));

		int playerPoints = model.PlayerGuildKills;
		int opponentPoints = model.OpponentGuildKills;
		float playerBarFill = playerPoints + BASE_POINTS;
		float opponentBarFill = opponentPoints + BASE_POINTS;
		float targetPercent = playerBarFill / (playerBarFill + opponentBarFill);

		float percentChange = targetPercent - PlayerGuildBar.Percent;
		// Overshoots by twice the change before settling. Example: bar at 0.50, target 0.55,
		// change 0.05, overshoot 0.65, then back to 0.55.
		float overshootPercent = targetPercent + percentChange * 2;
		StartCoroutine(PlayerGuildBar.PercentTo(overshootPercent, 1, 0.1f));
		// Only the opponent bar is awaited; both bars were started with the same timing.
		yield return StartCoroutine(OpponentGuildBar.PercentTo(1 - overshootPercent, 1, 0.1f));

		StartCoroutine(PlayerGuildBar.PercentTo(targetPercent, 1, 0.1f));
		StartCoroutine(OpponentGuildBar.PercentTo(1 - targetPercent, 1, 0.1f));

		float skyRedTintWidth = Screen.width * (1 - targetPercent) + 400;
		Vector2 skyRedTintTargetDim = new Vector2(skyRedTintWidth, SkyRedTint.dimensions.y);
		Go.addTween(new GoTween(SkyRedTint, 0.2f, new GoTweenConfig().vector2Prop("dimensions", skyRedTintTargetDim).setEaseType(GoEaseType.QuadInOut)));
		foreach(Fader highlight in BlueHighlights)
		{
			Go.addTween(new GoTween(highlight, 0.2f, new GoTweenConfig().floatProp("alpha", targetPercent).setEaseType(GoEaseType.QuadInOut)));
		}
		foreach(Fader highlight in RedHighlights)
		{
			Go.addTween(new GoTween(highlight, 0.2f, new GoTweenConfig().floatProp("alpha", 1 - targetPercent).setEaseType(GoEaseType.QuadInOut)));
		}
		
		yield return new WaitForSeconds(0.5f);
	}

	/// <summary>
	/// Called from the portrait press callbacks. The index is valid for both the portrait array and
	/// the stored list because initialize built them in the same loop.
	/// </summary>
	void showLeaderDetails(bool forOpponent, int index)
	{
		LeaderIsland foundLeader = forOpponent ? OpponentLeaders[index] : PlayerLeaders[index];
		ServiceRankLeaderboardData leaderData = forOpponent ? opponentLeadersData[index] : playerLeadersData[index];

		TooltipNameText.text = leaderData.Name;
		// An empty stat is shown as 0.
		TooltipPointsText.text = leaderData.Stat != string.Empty ? leaderData.Stat : "0";

		Vector3 tooltipPos = new Vector3(foundLeader.transform.position.x, foundLeader.transform.position.y, Tooltip.transform.position.z);
		// Places the tooltip beside the portrait: 1.15 plus half its scaled width, to the right
		// for player leaders and to the left for opponents. It also moves up by half the
		// portrait's scaled height, which uses the x scale as well.
		float xOffset = 1.15f + (foundLeader.GetComponent<LeaderIsland>().Portrait.GetBounds().size.x * foundLeader.transform.lossyScale.x * 0.5f);
		tooltipPos.x += forOpponent ? -xOffset : xOffset;
		float yOffset = foundLeader.GetComponent<LeaderIsland>().Portrait.GetBounds().size.y * foundLeader.transform.lossyScale.x * 0.5f;
		tooltipPos.y += yOffset;
		Tooltip.transform.position = tooltipPos;
		Tooltip.SetActive(true);
	}

	void hideLeaderDetails()
	{
		Tooltip.SetActive(false);
	}
}
