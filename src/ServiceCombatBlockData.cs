/*
 * Records one block inside a combat action: the blocking card, the skill id and the value. It is
 * built either from JSON or directly from those three values.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceCombatBlockData : DorvaDex.Data.ServiceData
{
	/// <summary>
	/// SkillID can be compared with this skill id, for instance through
	/// ServiceCombatActionData.CardBlock.
	/// </summary>
	public const string SKILL_ARMORED = "armored";

    public ServiceCombatBlockData()
	{
	}

	public ServiceCombatBlockData(int CardUID, string SkillID, int Value)
	{
		this.CardUID = CardUID;
		this.SkillID = SkillID;
		this.Value = Value;
	}

    public ServiceCombatBlockData(DorvaDex.Data.JSONObject json)
    {
        Map(json);
    }

    public int CardUID
    {
        get;
        set;
    }

    public string SkillID
    {
        get;
        set;
    }

    public int Value
    {
        get;
        set;
    }

    public override void Map(DorvaDex.Data.JSONObject json)
    {
        base.Map(json);
        // The skill id comes from the "skill" key rather than "skill_id", and is an empty string
        // when missing.
        CardUID = DorvaDex.Data.JSONUtils.ToJSONInt(json, "card_uid", 0);
        SkillID = DorvaDex.Data.JSONUtils.ToJSONString(json, "skill", string.Empty);
        Value = DorvaDex.Data.JSONUtils.ToJSONInt(json, "value", 0);
    }

    /// <summary>
    /// ServiceCombatActionData joins this text into its BlockText.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[ServiceCombatBlockData: CardUID={0}, SkillID={1}, Value={2}]", CardUID, SkillID, Value);
    }
}
