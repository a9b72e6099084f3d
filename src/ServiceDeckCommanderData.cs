/*
 * A deck's commander: a deck card with XP progress, unlock state, training level and squad and
 * user IDs. Map reads these after the card fields, and CopyData copies the card fields before its
 * own.
 */
using System;
using DorvaDex.Data;
using LanviMex.Data;

[Serializable]
public class ServiceDeckCommanderData : ServiceDeckCardData
{
	public ServiceDeckCommanderData() : base()
	{

	}

	public ServiceDeckCommanderData(JSONObject json)
	{
		base.Map(json);
		Map(json);
	}

	public ServiceDeckCommanderData(ServiceDeckCommanderData data)
	{
		CopyData(data);
	}

	public int XP { get; set; }
	public int BaseXP { get; set; }
	public int NextXP { get; set; }
	public bool IsUnlocked { get; set; }
	public int TrainingLevel { get; set; }
	public int SquadID { get; set; }
	public int UserID { get; set; }

	protected void CopyData(ServiceDeckCommanderData data)
	{
		base.CopyData(data);

		XP = data.XP;
		BaseXP = data.BaseXP;
		NextXP = data.NextXP;
		IsUnlocked = data.IsUnlocked;
		TrainingLevel = data.TrainingLevel;
		SquadID = data.SquadID;
		UserID = data.UserID;
  }

	public override void Map(JSONObject json)
	{
		base.Map(json);
		
		XP = json.ToJSONInt("xp", 0);
		NextXP = json.ToJSONInt("next_level_xp", 1);

		BaseXP = json.ToJSONInt("base_level_xp", 0);
		IsUnlocked = json.ToJSONBool("unlocked", false);

        TrainingLevel = json.ToJSONInt("training_level", 0);

        SquadID = json.ToJSONInt("squad_id", 0);
		UserID = json.ToJSONInt("user_id", 0);

		// hero_id, when present, replaces the card ID that the base mapping took from unit_id;
		// without it that value stays.
		if (json.HasField ("hero_id")) {
			CardID = json.ToJSONInt ("hero_id", 0);
		}
  }

}
