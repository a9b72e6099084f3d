/*
 * Holds a player's PVP standing as read from JSON, including optional win-streak data. Points is
 * not stored. It looks up the level data for the current Level on each read and returns either the
 * platinum rating or the regular points.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServicePVPPlayerData : ServiceData
{
	public ServicePVPPlayerData() : base() {}
	
	public ServicePVPPlayerData(JSONObject json) : base()
	{
		this.Map(json);
	}

	public int Rank { get; set; }
	public int Level { get; set; }
	public int PVPPoints { get; set; }
	public int PlatinumPoints { get; set; }
	public int Points
	{
		get
		{
			// For example, with PVPPoints 300 and PlatinumPoints 1800 at a level whose IsPlatinum
			// is true, Points returns 1800. Level must be mapped before this is read.
			return Managers.Arena.GetRankData( Level ).IsPlatinum ? PlatinumPoints : PVPPoints;
		}
	}
	public int NextLevelPoints { get; set; }
	public int WinCount { get; set; }
	public int WinStreakWins { get; set; }
	public int WinStreakMaxWins { get; set; }
	public long WinStreakEndTime { get; set; }
	public float WinStreakBonus { get; set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);

		this.Rank = json.ToJSONInt("rank", 0);
		this.Level = json.ToJSONInt("level", 0);
		this.PlatinumPoints = json.ToJSONInt("rating", 0);
		this.PVPPoints = json.ToJSONInt("points", 0);
		this.NextLevelPoints = json.ToJSONInt("next_level_points", 0);
		this.WinCount = json.ToJSONInt("win_count", 0);

		// When "winstreak_data" is absent, the streak properties keep whatever values they already
		// had.
		if (json.HasField("winstreak_data"))
		{
			JSONObject winstreak = json.GetField("winstreak_data");
			this.WinStreakWins = winstreak.ToJSONInt("wins", 0);
			// WinStreakMaxWins passes 10 as its default, while the other streak values pass 0.
			this.WinStreakMaxWins = winstreak.ToJSONInt("max_wins", 10);
			this.WinStreakEndTime = winstreak.ToJSONLong("end_time", 0);
			this.WinStreakBonus = winstreak.ToJSONFloat("bonus", 0f);
		}
	}
}
