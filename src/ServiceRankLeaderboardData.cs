/*
 * Maps one leaderboard row: user, rank, points, an optional commander card and guild fields.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceRankLeaderboardData : ServiceData
{
	public ServiceRankLeaderboardData() : base() {}
	
	public ServiceRankLeaderboardData(JSONObject json) : base()
	{
		this.Map(json);
	}
	
	public int UserId { get; set; }
	public int Rank { get; set; }
	public int Level { get; set; }
	public string Stat { get; set; }
	public int Points { get; set; }
	public float Percentage { get; set; }
	public string Name { get; set; }
	public ServiceCardData Commander { get; set; }
	public int GuildID { get; set; }
	public int GuildIcon { get; set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);

		this.UserId = json.ToJSONInt("user_id", 0);
		this.Name = json.ToJSONString("name", string.Empty);
		this.Rank = json.ToJSONInt("rank", 0);
		this.Level = json.ToJSONInt("level", 0);
		this.Stat = json.ToJSONString("stat", string.Empty);		
		// A "rating" field, when present, overrides "pvp_points". For example,
		// {"pvp_points":500,"rating":1800} gives Points 1800.
		this.Points = json.ToJSONInt("pvp_points", 0);
		if (json.HasField("rating"))
		{
			this.Points = json.ToJSONInt("rating", 0);
		}
		this.Percentage = json.ToJSONFloat("p", 0.0f);
		// Commander stays null when the row has no "commander" field.
		if ( json.HasField( "commander" ) )
		{
			this.Commander = new ServiceCardData( json.GetField( "commander" ));
		}

		// The guild fields are read from "faction_id" and "icon".
		this.GuildID = json.ToJSONInt( "faction_id", 0 );
		this.GuildIcon = json.ToJSONInt( "icon", 0 );
	}
}
