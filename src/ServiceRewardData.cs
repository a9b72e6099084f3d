/*
 * Collects every kind of reward a server response can carry into one ServiceRewardData:
 * currencies, cards, items, XP, salvage and arena points, event points, leader tokens and display
 * assets. Map accepts alternative key names and two shapes for the card and hero_xp fields,
 * normalising both into ServiceRewardUnitData lists. IsEmpty then checks the mapped values to
 * decide whether anything was granted.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceRewardData : ServiceData
{
	public ServiceRewardData() : base ()
	{
		this.Cards = new List< ServiceRewardUnitData >();
		this.LeaderTokens = new List<ServiceRewardUnitData>();
	}

	/// <summary>
	/// The JSON constructor relies on Map to assign Cards and LeaderTokens. Items is null after the
	/// parameterless constructor.
	/// </summary>
	public ServiceRewardData(JSONObject json) : base()
	{
		this.Map(json);
	}

	public int SoftCurrency { get; set; }
	public int HardCurrency { get; set; }
	public List< ServiceRewardUnitData > Cards { get; set; }
	public List< ServiceUserItemData > Items { get; set; }
	public int Pack { get; set; }
	public int StarterPack { get; set; }
	public int XP { get; set; }

	/// <summary>
	/// Salvages the points.
	/// 
	/// NOTE: This property is NOT associated with the salvage_points field directly when coming from the Service API. 
	/// Do not expect to see any change there. Instead, look at Engine.UI.GainedReward, where the ServiceRewardData 
	/// will be used, and look at how the SP points are parsed for UI display.
	/// </summary>
	public int SalvagePoints { get; set; }
	
	public int ArenaRating { get; set; }
	public int ArenaPoints { get; set; }
	public int GuildWarPoints { get; set; }
	public ServiceRewardUnitData EventPoints { get; set; }
	public List< ServiceRewardUnitData > LeaderTokens { get; set; }
	public ServiceAnimatedPrefabData OpenEffect { get; set; }
	public ServiceAssetPrefabData BannerPrefab { get; set; }
	public string Title { get; set; }
	
	public override void Map(JSONObject json)
	{
		base.Map(json);
		
		// "gold" takes precedence over "sc" when both are present.
		if( json.HasField("gold"))
        {
			this.SoftCurrency = json.ToJSONInt("gold", 0);	
		}
        else
        {
            this.SoftCurrency = json.ToJSONInt("sc", 0);
        }

		this.HardCurrency = json.ToJSONInt("hc", 0);
		this.Cards = json.ToJSONList<ServiceRewardUnitData>( "card" );
        // Only the first entry is checked. An ID of 0 there is treated as a sign that the field
        // held plain integers rather than objects.
        bool cardFieldIsIntegerList = this.Cards.Count > 0 && this.Cards[ 0 ].ID == 0;

        // if the data was in a list of integers due to the server's response, convert into only ID values
        if (cardFieldIsIntegerList)
        {
            Cards = new List<ServiceRewardUnitData>();
            List<int> cardIDs = json.ToJSONIntList("card");

            // For example, "card":[12,40] becomes two rewards with IDs 12 and 40, both at Level 1.
            foreach (int id in cardIDs)
            {
                ServiceRewardUnitData reward = new ServiceRewardUnitData();
                reward.ID = id;
                reward.Level = 1;
                Cards.Add(reward);
            }
        }


		if( json.HasField("item"))
		{		
			this.Items = json.ToJSONList< ServiceUserItemData >("item");
		}
		else
		{
			this.Items = json.ToJSONList< ServiceUserItemData >("items");
		}

		this.XP = json.ToJSONInt( "xp", 0 );
		this.SalvagePoints = json.ToJSONInt( "sp", 0);
		this.ArenaRating = json.ToJSONInt("rating_change",0);
		this.ArenaPoints = json.ToJSONInt("points",0);
		this.GuildWarPoints = json.ToJSONInt("guild_war_points",0);
		this.Pack = json.ToJSONInt("pack", 0);
		this.StarterPack = json.ToJSONInt("starterPack", 0);
		
		// EventPoints passes null as its default, and IsEmpty counts any non-null value as a
		// reward.
		this.EventPoints = json.ToJSONValue< ServiceRewardUnitData >("event", null );
		
		if( json.HasField("banner_prefab"))
		{
			this.BannerPrefab = new ServiceAssetPrefabData(json.GetField("banner_prefab"));
		}

		this.LeaderTokens = json.ToJSONList<ServiceRewardUnitData>( "hero_xp" );
        // As with cards, a first entry with ID 0 switches to reading hero_xp as a single object
        // with "hero_id" and "xp".
        bool heroXPFieldIsIntegerList = this.LeaderTokens.Count > 0 && this.LeaderTokens[ 0 ].ID == 0;
        if( json.HasField("hero_xp") && heroXPFieldIsIntegerList)
        {

            LeaderTokens = new List<ServiceRewardUnitData>();

            int id = json.GetField("hero_xp").ToJSONInt("hero_id", 0);
            int xp = json.GetField("hero_xp").ToJSONInt("xp", 0);

            // A zero hero_id leaves LeaderTokens empty. For example, {"hero_id":7,"xp":250}
            // produces one token with ID 7 and Number 250.
            if (id != 0)
            {
                ServiceRewardUnitData reward = new ServiceRewardUnitData();
                reward.ID = id;
                reward.Number = xp;
                LeaderTokens.Add(reward);
            }
        }

        // open_effect matches to the Animated Prefab info for the server
        if (json.HasField("open_effect"))
        {
            this.OpenEffect = new ServiceAnimatedPrefabData(json.GetField("open_effect"));
        }

		this.Title = json.ToJSONString("title", string.Empty);
	}
	
	/// <summary>
	/// Returns false as soon as any counted reward is non-zero or non-empty. Passing excludePVP
	/// true ignores ArenaRating and ArenaPoints, so a reward holding only arena points reads as
	/// empty. GuildWarPoints, OpenEffect, BannerPrefab and Title never affect the result.
	/// </summary>
	public bool IsEmpty( bool excludePVP = false )
	{
		if ( ( this.SoftCurrency != 0 ) || ( this.HardCurrency != 0 ))
		{
			return false;
		}
		
		if ( (this.Cards != null) && (this.Cards.Count > 0))
		{
			return false;
		}
		
		if ( ( this.Items != null ) && ( this.Items.Count > 0 ))
		{
			return false;
		}
		
		if ( (this.XP != 0 ) || ( this.SalvagePoints != 0 ) || ( (!excludePVP) && ((this.ArenaRating != 0) || (this.ArenaPoints != 0))) ||(this.EventPoints != null)|| (this.Pack != 0) || (this.StarterPack != 0) )
		{
			return false;
		}

		if ( ( this.LeaderTokens != null ) && ( this.LeaderTokens.Count > 0 ) )
		{
			return false;
		}
		
		return true;
	}
}
