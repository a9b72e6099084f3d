using System.Collections.Generic;
using DorvaDex.Data;


/// <summary>
/// A card's saved state from resume data. The JSON key is the card's position, and the value holds
/// short field names.
/// </summary>
public class ServiceCombatPreviousCardData : ServiceData
{

	public int CardUID;
	public List<ServiceCombatStatusData> Status;
	public List<ServiceSkillData> Skills;
	public int BaseAttack;
	public int BaseDefense;
	public int BaseRarity;

	public ServiceCombatPreviousCardData() : base()
	{
	}

	public ServiceCombatPreviousCardData(JSONObject json) : this()
	{
		Map(json);
	}


	override public void Map(JSONObject json)
	{ 
        // The key is 1-based. Subtracting one lines it up with the CardUID values in CardMap. A
        // non-numeric key throws.
        CardUID = int.Parse(json.Key) - 1;

        //base attack, defense, and rarity are sent in the battle resume data. we need these
        //to calculate the skill value bonuses.
        BaseAttack = JSONUtils.ToJSONInt(json, "a");
        BaseDefense = JSONUtils.ToJSONInt(json, "m");
        BaseRarity = JSONUtils.ToJSONInt(json, "r");

        //card status comes in as a dictionary of status name to value
        Dictionary<string, string> statuses_dict = json.GetField("st").ToDictionary();
        Status = new List<ServiceCombatStatusData>();

        foreach (var kvp in statuses_dict)
        {
            string statusName = kvp.Key;

            // Resume data says "fast" where the rest of the code uses "wait", so the name is
            // rewritten to match STATUS_WAIT.
            if (statusName == "fast")
            {
                statusName = "wait";
            }

            // Status values must be integer strings, or int.Parse throws.
            Status.Add(new ServiceCombatStatusData(CardUID, statusName, int.Parse(kvp.Value)));
        }

        Skills = json.ToJSONList<ServiceSkillData>("sk");
    }
}
