/*
 * Turns a mission JSON object into a ServiceMissionData, plus a list of ServiceMissionRewardData
 * entries read from its "rewards" and "mastery_rewards" sub-objects. The mission's Map calls the
 * base Map first and then reads flat fields. For each reward sub-object it asks ToJSONList for the
 * entries under a given key, and each entry then runs ServiceMissionRewardData.Map, which decides
 * on its own whether it is a card or a gold reward. GoldReward and XPReward are top-level values
 * kept apart from the Rewards list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceMissionData : ServiceData
{
	public ServiceMissionData() : base()
	{
		Rewards = new List<ServiceMissionRewardData>();
	}
	
	/// <summary>
	/// The JSON constructor relies on Map to create Rewards. MasteryRewards stays null unless
	/// "mastery_rewards" is present, and the parameterless constructor leaves it null as well.
	/// </summary>
	public ServiceMissionData(JSONObject json) : base()
	{
		this.Map(json);
	}
			
	public int MissionID { get; set; }
	public int CampaignID { get; set; }
	public int CommanderID { get; set; }
	public int CommanderLevel { get; set; }
	public string Name { get; set; }
	public string Description { get; set; }
	public string EnemyName { get; set; }
	public int EnergyReq { get; set; }
	public int Level { get; set; }
	public float DifficultyLevel { get; set; }
	public int PowerLevel { get; set; }
	public int GoldReward { get; set; }
	public int XPReward { get; set; }
	
	public List<ServiceMissionRewardData> Rewards { get; set; }
	public List<ServiceMissionRewardData> MasteryRewards { get; set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);
		
		this.CampaignID = json.ToJSONInt("campaign_id", 0);
		this.MissionID = json.ToJSONInt("id", 0);
		this.CommanderID = json.ToJSONInt("commander", 0);
		this.CommanderLevel = json.ToJSONInt("commander_level", 0);
		this.Name = json.ToJSONString("name", string.Empty);
		this.Description = json.ToJSONString("desc", string.Empty);
		this.EnemyName = json.ToJSONString("enemy_name", string.Empty);
		this.EnergyReq = json.ToJSONInt("energy", 0);
		// Level passes 1 as its default, while the other numeric fields pass 0.
		this.Level = json.ToJSONInt("level", 1);
		this.DifficultyLevel = json.ToJSONFloat("difficulty_level",0.0f);
		this.PowerLevel = json.ToJSONInt("power_level",0);		
		
		// Rewards is replaced with a fresh list before the optional branch, so mapping the same
		// instance again does not keep entries from the earlier payload.
		this.Rewards = new List<ServiceMissionRewardData>();		
		this.GoldReward = json.ToJSONInt("gold", 0);
		this.XPReward = json.ToJSONInt("xp", 0);	
		if( json.HasField( "rewards" ))
		{
			// Card entries come first and gold entries are appended after them. For example, a
			// "rewards" object holding two card entries and one gold entry gives a three-item list
			// in that order.
			this.Rewards = json.GetField( "rewards" ).ToJSONList<ServiceMissionRewardData>( "card" );
			this.Rewards.AddRange(json.GetField( "rewards" ).ToJSONList<ServiceMissionRewardData>("gold"));			
		}
		
		if ( json.HasField( "mastery_rewards" ) )
		{
			// Only the "card" key is read here, so mastery rewards never include gold entries
			// produced by this method.
			this.MasteryRewards = json.GetField( "mastery_rewards" ).ToJSONList<ServiceMissionRewardData>( "card" );			
		}
	}
}

public class ServiceMissionRewardData : ServiceData
{
	public const string TYPE_CARD = "card";
	public const string TYPE_GOLD = "gold";
	public const string TYPE_ITEM = "item";
	
	public ServiceMissionRewardData() : base() {}

	public string Type { get; set; }
	public int MinLevel {get; set; }
	public int Value { get; set; }
	public int Quantity { get; set; }

	/// <summary>
	/// The presence of a "gold" field alone chooses the type. {"gold":250} maps to Type gold with
	/// Value and Quantity both 250. {"id":9,"number":3} maps to card 9, and with "base" absent, the
	/// nested "number" lookup supplies a Quantity of 3; with neither key present, Quantity is 1.
	/// </summary>
	public override void Map(JSONObject json)
	{		
		if ( json.HasField( "gold" ))
		{
			this.Type = TYPE_GOLD;
			this.Value = json.ToJSONInt( "gold", 0 );
			this.Quantity = this.Value;
		}
		else
		{
			this.Type = TYPE_CARD;
			this.Value = json.ToJSONInt( "id", 0);
			this.Quantity = json.ToJSONInt("base", json.ToJSONInt("number",1));
		}
		this.MinLevel = json.ToJSONInt("min_level",0);
	}

}
