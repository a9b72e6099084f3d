/*
 * Maps one PVP level definition from JSON: point cap, gold, win and loss points, recharge time,
 * image and the platinum flag. IsPlatinum here is the flag that ServicePVPPlayerData.Points checks
 * through Managers.Arena.GetRankData to pick which points value to report.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServicePVPLevelData : ServiceData
{
	public ServicePVPLevelData() : base() {}
	
	public ServicePVPLevelData(JSONObject json) : base()
	{
		this.Map(json);
	}

	public int Id { get; set; }
	public int BasePoints { get; set; }
	public int MaxPoints { get; set; }
	public int CannotDropLevel { get; set; }
	public int Gold { get; set; }
	public int WinPoints { get; set; }
	public int LosePoints { get; set; }
	public int RechargeTime { get; set; }
	public int DefenseCardLevel { get; set; }
	public bool IsPlatinum { get; set; }
	public int PlatinumRating { get; set; }
	public string Image { get; set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);
		
		this.Id = json.ToJSONInt("id", 0);
		// BasePoints is always set to 0 rather than read from the payload.
		this.BasePoints = 0;
		// MaxPoints comes from the "points" field, and CannotDropLevel comes from
		// "cannot_drop_rank".
		this.MaxPoints = json.ToJSONInt("points", 0);
		this.CannotDropLevel = json.ToJSONInt("cannot_drop_rank", 0);
		this.Gold = json.ToJSONInt("gold", 0);
		this.WinPoints = json.ToJSONInt("win", 0);
		this.LosePoints = json.ToJSONInt("loss", 0);
		this.RechargeTime = json.ToJSONInt("recharge_time", 0);
		this.Image = json.ToJSONString("image", string.Empty);
		this.DefenseCardLevel = json.ToJSONInt("defense_card_level", 0);
		this.IsPlatinum = json.ToJSONBool("platinum", false);
		// PlatinumRating is read from "rating", the same key that ServicePVPPlayerData uses for
		// PlatinumPoints.
		this.PlatinumRating = json.ToJSONInt("rating", 0);
	}
}
