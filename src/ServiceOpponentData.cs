/*
 * Builds a ServiceOpponentData from an opponent JSON object: identity, rating, rewards, guild,
 * dialog lines and prominent skills. Dialog text is resolved through LocalizationUtil, using a
 * "Strings/"-prefixed key and passing the server's plain text as the second argument. The
 * prominent skills object is walked key by key, and each entry becomes a ServiceSkillData.
 */
using UnityEngine;
using System.Collections.Generic;
using DorvaDex.Data;

public class ServiceOpponentData : ServiceData
{
	public ServiceOpponentData() : base() {}
	
	public ServiceOpponentData(JSONObject json) : base()
	{
		this.Map(json);
	}

	public int UserID { get; set; }
	public int Location { get; set; }
	public string Name { get; set; }
	public int Level { get; set; }
	public ServiceCardData Commander { get; set; }
	public int PVPRating { get; set; }
	public int GoldReward { get; set; }
	public int PointsReward { get; set; }
	public int RefreshCost { get; set; }
	public List<ServiceSkillData> TopSkills { get; set; }
	public int LeaderTokenIDReward { get; set; }
	public string OpponentDialog { get; set; }
	public string PlayerDialog { get; set; }
	public List<int> ItemRewardIDs { get; set; }
	public string GuildName { get; set; }
	public int GuildIcon { get; set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);
		this.UserID = json.ToJSONInt("user_id", 0);
		this.Location = json.ToJSONInt("location", 0);
		this.Name = json.ToJSONString("name", string.Empty);
		this.Level = json.ToJSONInt("level", 0);
		// The commander is always constructed from the "commander" field, with no HasField check,
		// unlike the optional sections below.
		this.Commander = new ServiceCardData(json.GetField("commander"));
		this.PVPRating = json.ToJSONInt("pvp_rating", 0);
		this.GoldReward = json.ToJSONInt("gold_reward", 0);
		this.PointsReward = json.ToJSONInt("points_reward", 0);
		this.RefreshCost = json.ToJSONInt("refresh_cost", 0);
		// LeaderTokenIDReward is read from the "hero_xp_id" field.
		this.LeaderTokenIDReward = json.ToJSONInt("hero_xp_id", 0);
		this.ItemRewardIDs = json.ToJSONIntList("item_reward");
		this.GuildName = json.ToJSONString("guild_name", string.Empty);
		this.GuildIcon = json.ToJSONInt("guild_icon", 0);

		// Without "opponent_dialog_key", the lookup path is just "Strings/". The plain
		// "opponent_dialog" text is handed over as the second argument in both cases.
		string opponentDialogKey = string.Empty;
		if ( json.HasField( "opponent_dialog_key" ))
		{
			opponentDialogKey = json.ToJSONString("opponent_dialog_key", string.Empty);
		}
		this.OpponentDialog = LanviMex.Utils.LocalizationUtil.getLocalizedString("Strings/" + opponentDialogKey, json.ToJSONString("opponent_dialog", string.Empty));
		
		string playerDialogKey = string.Empty;
		if ( json.HasField( "player_dialog_key" ))
		{
			// dialog is a key, we need to see if we have the localized version
			playerDialogKey = json.ToJSONString("player_dialog_key", string.Empty);
		}
		this.PlayerDialog = LanviMex.Utils.LocalizationUtil.getLocalizedString("Strings/" + playerDialogKey, json.ToJSONString( "player_dialog", string.Empty));
		
		// TopSkills is always a list, empty when "prominent_skills" is missing.
		this.TopSkills = new List<ServiceSkillData>();
		if ( json.HasField( "prominent_skills" ))
		{
			// Each key of the object is a skill ID, and its integer value is stored in X. For
			// example, {"fireball": 2} adds one skill with SkillID "fireball" and X 2.
			foreach( string id in json.GetField( "prominent_skills" ).keys )
			{
				int upgradeIndex = json.GetField( "prominent_skills" ).ToJSONInt(id, 0);
				ServiceSkillData skill = new ServiceSkillData();
				skill.SkillID = id;
				skill.X = upgradeIndex;
				this.TopSkills.Add(skill);
			}
		}
	}
}
