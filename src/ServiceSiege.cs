/*
 * Defines the Siege data shapes: island definitions, possession state per location, past results
 * per day, and the player's current status. These classes override Map without calling the base
 * Map. ServiceSiegeStatusData reads its location lists through ToJSONList, and each
 * ServiceSiegeLocationData in turn holds a nested island definition from its "data" field, along
 * with its defending guild members.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;
using LanviMex.Utils;


// ServiceSiegeLocationIslandData holds information about a single location (island).
public class ServiceSiegeLocationIslandData : ServiceData
{
	public ServiceSiegeLocationIslandData() : base(){}
	
	public int LocationID { get; set; }		
	public string Name{ get; set; }
	public int BattlegroundID { get; set; }
	public int BundleID { get; set; }
	public string Terrain { get; set; }
	public string Island { get; set; }
	public string Background { get; set; }
	public string Sky { get; set; }
	
	public override void Map( JSONObject json )
	{
		this.LocationID = json.ToJSONInt( "id", 0 );
		this.Name = json.ToJSONString( "name", string.Empty );
		this.BattlegroundID = json.ToJSONInt( "battleground_id", 0 );
		this.BundleID = json.ToJSONInt( "asset_bundle", 0 );
		this.Terrain = json.ToJSONString( "terrain", string.Empty );
		// Island is read from the "location" key, not from a key named "island".
		this.Island = json.ToJSONString( "location", string.Empty );
		this.Background = json.ToJSONString( "background", string.Empty );
		this.Sky = json.ToJSONString( "sky", string.Empty );
	}
}

// ServiceSiegeLocationData holds information about the state of possession of a single location (island).
public class ServiceSiegeLocationData : ServiceData
{
	public ServiceSiegeLocationData() : base(){}
	public int GuildID { get; set; }
	public int SlotID { get; set; }
	public int LocationID { get; set; }
	public int Health { get; set; }
	public int MaxHealth { get; set; }
	public int BonusPoints { get; set; }
	public ServiceSiegeLocationIslandData Island { get; set; }
	public List<ServiceGuildMemberData> Defenders { get; set; }
	
	public override void Map( JSONObject json )
	{
		this.GuildID = json.ToJSONInt( "faction_id", 0 );
		this.SlotID = json.ToJSONInt( "slot_id", 0 );
		this.LocationID = json.ToJSONInt( "location_id", 0 );
		this.Health = json.ToJSONInt( "hp", 0 );
		this.MaxHealth = json.ToJSONInt( "max_hp", 0 );
		this.BonusPoints = json.ToJSONInt( "bonus_points", 0 );
		// Island passes null as its default, so code reading Island.Name must allow for a location
		// without island data.
		this.Island = json.ToJSONValue< ServiceSiegeLocationIslandData >( "data", null );
		// Defenders come from the "users" field.
		this.Defenders = json.ToJSONList< ServiceGuildMemberData >( "users" );
	}
}


// ServiceSiegeHistoryData holds information about a past Siege opponent for one Siege day.
public class ServiceSiegeHistoryData : ServiceData
{
	public ServiceSiegeHistoryData() : base(){}
	
	// event and player info
	public int EventID { get; set; }
	public int Points { get; set; }
	public int Rank { get; set; }
	
	// opponent info
	public int OpponentGuildID { get; set; }
	public string OpponentGuildName { get; set; }
	public int OpponentGuildIcon { get; set; }
	public int OpponentPoints { get; set; }
	public int OpponentRank { get; set; }
	
	// match info
	public bool IsWin { get; set; }
	/// <summary>
	/// Date is kept as the raw server string and is not parsed here.
	/// </summary>
	public string Date { get; set; }
	
	public override void Map( JSONObject json )
	{
		// event and player info
		this.EventID = json.ToJSONInt( "event_id", 0 );
		this.Points = json.ToJSONInt( "points", 0 );
		this.Rank = json.ToJSONInt( "end_rank", 0 );
		
		// opponent info
		this.OpponentGuildID = json.ToJSONInt( "enemy_faction_id", 0 );
		this.OpponentGuildName = json.ToJSONString( "enemy_faction_name", string.Empty );
		this.OpponentGuildIcon = json.ToJSONInt( "enemy_faction_icon", 0 );
		this.OpponentPoints = json.ToJSONInt( "enemy_points", 0 );
		this.OpponentRank = json.ToJSONInt( "enemy_end_rank", 0 );
		
		// match info
		this.IsWin = json.ToJSONBool( "is_win", false );
		this.Date = json.ToJSONString( "date", string.Empty );
	}
}


// ServiceSiegeStatusData holds information about a player's Siege relations and state for one Siege day
public class ServiceSiegeStatusData : ServiceData
{
	public ServiceSiegeStatusData() : base(){}
	
	public int NumAttacks { get; set; }
	public int MaxAttacks { get; set; }
	public int Points { get; set; }
	public int EndRank { get; set; }
	public int OpponentEndRank { get; set; }
	public int PlayerGuildRank { get; set; }
	public int OpponentGuildID { get; set; }
	public int OpponentPoints { get; set; }
	public string OpponentGuildName { get; set; }
	public int OpponentGuildIcon { get; set; }
	public int OpponentGuildRank { get; set; }
	public bool IsParticipating { get; set; }
	public bool IsMatched { get; set; }
	public int DefenseDeckID { get; set; }
	public int MinimumMemberReq { get; set; }
	public int LastUpdateTime { get; set; }
	public int LastEnemyUpdateTime { get; set; }
	public List< ServiceSiegeLocationData > Locations { get; set; }
	public List< ServiceSiegeLocationData > EnemyLocations { get; set; }
	public List< ServiceSiegeLocationIslandData > AvailableLocations { get; set; }
	
	public override void Map( JSONObject json )
	{
		this.NumAttacks = json.ToJSONInt( "num_attacks", 0 );
		this.MaxAttacks = json.ToJSONInt( "max_attacks", 0 );
		this.Points = json.ToJSONInt( "points", 0 );
		this.EndRank = json.ToJSONInt( "end_rank", 0 );
		this.OpponentEndRank = json.ToJSONInt( "enemy_end_rank", 0 );
		// PlayerGuildRank reads "rank", while EndRank reads "end_rank", in the same payload.
		this.PlayerGuildRank = json.ToJSONInt( "rank", 0 );
		this.OpponentGuildID = json.ToJSONInt( "enemy_faction_id", 0 );
		this.OpponentPoints = json.ToJSONInt( "enemy_points", 0 );
		this.OpponentGuildIcon = json.ToJSONInt( "enemy_faction_icon", 0 );
		this.OpponentGuildName = json.ToJSONString( "enemy_faction_name", string.Empty );
		this.OpponentGuildRank = json.ToJSONInt( "enemy_rank", 0 );
		this.DefenseDeckID = json.ToJSONInt( "defense_deck_id", 0 );
		this.Locations = json.ToJSONList< ServiceSiegeLocationData >( "locations" );
		this.EnemyLocations = json.ToJSONList< ServiceSiegeLocationData >( "enemy_locations" );
		this.AvailableLocations = json.ToJSONList< ServiceSiegeLocationIslandData >( "available_locations" );
		// Both flags are derived from the lists just read, so these lines must stay after the
		// ToJSONList calls. For example, an empty "enemy_locations" with three own locations gives
		// IsParticipating true and IsMatched false.
		this.IsParticipating = ( Locations.Count > 0 );
		this.IsMatched = ( EnemyLocations.Count > 0);
		this.MinimumMemberReq = json.ToJSONInt("min_members", 0 );
		// The update times are read as int, unlike the long end time used for the PVP win streak.
		this.LastUpdateTime = json.ToJSONInt("last_update_time", 0 );
		this.LastEnemyUpdateTime = json.ToJSONInt("enemy_last_update_time", 0);
	}
}
