/*
 * Holds the player's arena (PvP) state taken from server responses and turns the rank table into
 * point values. OnAPIResponse fills PVPOpponent, PlayerPvPData and RankData from whichever of
 * those fields a response carries. The battle and opponent methods hand the request to
 * GameManager.Service coroutines. Each point and rank helper reads RankData through GetRankData,
 * where rank N spans from rank N-1's MaxPoints up to its own MaxPoints, so RankData must be filled
 * before any of them, or PlayerPvPLevelData, is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DorvaDex.Data;

[AddComponentMenu("Tyrant/Managers/Arena Manager")]
public class ArenaManager : GameManager
{
	public ServiceOpponentData PVPOpponent {get; private set;}
	public ServicePVPPlayerData PlayerPvPData{get; private set;}
	public List<ServicePVPLevelData> RankData{get; private set;}
	/// <summary>
	/// Reads PlayerPvPData.Level, so it throws until a response with "pvp_data" has arrived.
	/// </summary>
	public ServicePVPLevelData PlayerPvPLevelData { get { return GetRankData(PlayerPvPData.Level); }}
	
	/// <summary>
	/// Kept between calls and handed back until its server-given NextUpdateTime passes.
	/// </summary>
	private GetRankingsResponse GlobalRankings;
	private GetRankingsResponse LocalRankings;
	
	public override void Startup()
	{
		_status = TManagerStatus.Started;
	}
	
	public override void Shutdown()
	{
		_status = TManagerStatus.Shutdown;
	}
	
	public override void OnAPIResponse(DorvaDex.Data.JSONObject json)
	{
		if (json.HasField("hunting_targets"))
		{
			List<ServiceOpponentData> targets = json.ToJSONList<ServiceOpponentData>("hunting_targets");
			// Only the first target is kept, and the broadcast fires only when one exists, so an
			// empty list clears the opponent without notifying anyone.
			if (targets.Count > 0)
			{
				PVPOpponent = targets[0];
				Messenger.Broadcast("HUNTING_RIVALS_UPDATED");
			}
			else
			{
				PVPOpponent = null;
			}
		}

		if (json.HasField("pvp_data"))
		{
			PlayerPvPData = new ServicePVPPlayerData(json.GetField("pvp_data"));
		}

		if (json.HasField("pvp_ranks"))
		{
			// Sorting by Id matters because GetTierForPoints walks the list in order and
			// GetRankData falls back to Last(), the highest Id.
			RankData = json.ToJSONList<ServicePVPLevelData>("pvp_ranks").OrderBy(rankLevel => rankLevel.Id).ToList();
		}
	}

	public void StartArenaBattle(Action<StartArenaBattleResponse> callback) 
	{
		// Uses PVPOpponent.UserID, so an opponent must be set; after an empty "hunting_targets" it
		// is null.
		StartCoroutine(GameManager.Service.StartArenaBattle(PVPOpponent.UserID, callback));
	}
	
	public void StartPracticeBattle(Action<StartArenaBattleResponse> callback) 
	{
		StartCoroutine(GameManager.Service.StartPracticeBattle(PVPOpponent.UserID, callback));
	}

	public void StartGuildBattle(int OpponentID, Action<StartArenaBattleResponse> callback)
	{
		// Guild battles go through the practice battle call with an explicit opponent id instead
		// of PVPOpponent.
		StartCoroutine(GameManager.Service.StartPracticeBattle(OpponentID, callback));
	}

	public void RefreshArenaOpponent(Action<RefreshArenaOpponentResponse> callback) 
	{
		StartCoroutine(GameManager.Service.RefreshArenaOpponent(callback));
	}
	
	public void GetArenaOpponent(Action<GetArenaOpponentResponse> callback = null) 
	{
		StartCoroutine(GameManager.Service.GetArenaOpponent(callback));
	}
	
	public void GetGlobalRankings(Action<GetRankingsResponse> callback)
	{
		// A cache hit answers the callback at once, without starting a coroutine.
		if (GlobalRankings != null && GlobalRankings.NextUpdateTime > DorvaDex.AbstractManagers.GameTime.seconds)
		{
			if (callback != null) callback(GlobalRankings);
		}
		else
		{
			StartCoroutine(GameManager.Service.GetArenaGlobalRankings(res => 
			{
				// Only successful responses replace the cache; failed ones still reach the
				// callback.
				if (res.Response.Result) GlobalRankings = res;
				if (callback != null) callback(res);
			}));
		}
	}

	/// <summary>
	/// Example: rank 3 with rank 2's MaxPoints at 500 returns 500; ranks 1 and below return 0.
	/// </summary>
	public int GetRankBasePoints(int RankLevel)
	{
		if (RankLevel <= 1)
		{
			return 0;
		}
	
		ServicePVPLevelData rank = GetRankData(RankLevel-1);
		return rank.MaxPoints;
	}

	public ServicePVPLevelData GetRankData(int RankLevel)
	{
		// Levels below 1 become 1, and levels missing from the table resolve to the last entry;
		// Last() throws if RankData is empty.
		RankLevel = Mathf.Max(1, RankLevel);

		ServicePVPLevelData rank = RankData.Find(x => x.Id == RankLevel);
		if (rank == null)
		{
			// If the level can't be found use the highest rank because this be a platinum rank
			rank = RankData.Last();
		}
		return rank;

	}

	/// <summary>
	/// Picks the first rank whose MaxPoints exceeds Points: with MaxPoints 100, 250 and 500, 250
	/// points gives the third rank. It returns 0 once Points reaches every MaxPoints.
	/// </summary>
	public int GetTierForPoints(int Points)
	{
		int tier = 0;
		foreach (ServicePVPLevelData level in RankData)
		{
			if (Points < level.MaxPoints)
			{
				tier = level.Id;
				break;
			}
		}

		return tier;
	}

	public int GetPoints(int PVPLevel, float Percentage)
	{
		int basePoints = 0;
		if (PVPLevel > 1)
		{
			// Calculate the max points rank for points from the previous rank
			ServicePVPLevelData previousRank = GetRankData(PVPLevel - 1);
			basePoints = previousRank.MaxPoints;
		}

		ServicePVPLevelData rank = GetRankData(PVPLevel);
		// Example: level 2 with rank 1 at 100 and rank 2 at 300, Percentage 0.5 gives 100 +
		// round(200 × 0.5) = 200.
		return basePoints + Mathf.RoundToInt((rank.MaxPoints - basePoints) * Percentage);
	}

	public int GetBasePoints(int PVPLevel)
	{
		return PVPLevel > 1 ? GetRankData(PVPLevel - 1).MaxPoints : 0;
	}

	public int GetMaxPoints(int PVPLevel)
	{
		// get adjusted max points relative to base
		return GetRankData(PVPLevel).MaxPoints + GetBasePoints(PVPLevel - 1);
	}

	public int GetPoints(int PVPLevel, int Points)
	{
		int basePoints = 0;
		if (PVPLevel > 1)
		{
			// Calculate the max points rank for points from the previous rank
			ServicePVPLevelData previousRank = GetRankData(PVPLevel - 1);
			basePoints = previousRank.MaxPoints;
		}

		// Points counts from the rank's start: level 2 with rank 1 at 100 and Points 40 gives 140.
		return basePoints + Points;
	}

	public ServicePVPLevelData GetPlatinumRank()
	{
		// Null when no rank is flagged platinum.
		return RankData.FirstOrDefault(x => x.IsPlatinum);
	}
}
