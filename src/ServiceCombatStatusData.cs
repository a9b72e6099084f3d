/*
 * One status effect on a card: a flag name, an integer value, optional text, and a skill id
 * derived from the flag. It is built directly, as ServiceCombatPreviousCardData does for resume
 * data, or mapped from JSON as an object with status_flag and value or as a keyed number whose key
 * is the flag. Both paths set OriginatingSkill through getSkillId once the flag is known.
 */
using DorvaDex.Data;
using System.Collections.Generic;


public class ServiceCombatStatusData : ServiceData
{

    public const string STATUS_WAIT = "wait";
    public const string STATUS_HEALTH = "health";
    public const string STATUS_BASE_HEALTH = "base_health";
    public const string STATUS_ARMOR = "armor";
    public const string STATUS_INSPIRE = "inspire";
    public const string STATUS_ATTACK = "attack";
    public const string STATUS_BASE_ATTACK = "base_attack";
    public const string STATUS_ATTACK_BOOST = "attack_boost";
    public const string STATUS_WEAKEN = "weaken";
    public const string STATUS_BARRIER = "barrier";
    public const string STATUS_POISON = "poison";
    public const string STATUS_BERSERK = "berserk";
    public const string STATUS_COOLDOWN = "cooldown";
    public const string STATUS_BODYGUARD = "bodyguard";
    public const string STATUS_HIJACK = "hijack";
    public const string STATUS_SKILL = "skill_value";
    public const string IMBUED_SKILL = "imbued_value";

    /// <summary>
    /// Ranks for status flags, spaced by 100 from base health up to cooldown; wait, bodyguard,
    /// hijack, skill_value and imbued_value have no rank.
    /// </summary>
    private static Dictionary<string, int> statusOrderKey = new Dictionary<string, int>()
    {
        {STATUS_BASE_HEALTH, 100},
        {STATUS_BASE_ATTACK, 200},
        {STATUS_HEALTH, 300},
        {STATUS_ARMOR, 400},
        {STATUS_INSPIRE, 500},
        {STATUS_ATTACK, 600},
        {STATUS_ATTACK_BOOST, 700},
        {STATUS_WEAKEN, 800},
        {STATUS_BARRIER, 900},
        {STATUS_POISON, 1000},
        {STATUS_BERSERK, 1100},
        {STATUS_COOLDOWN, 1200}
    };


    public ServiceCombatStatusData() : base()
	{
	}

    /// <summary>
    /// StatusString defaults to empty here, while Map takes whatever status_string yields.
    /// </summary>
    public ServiceCombatStatusData(int CardUID, string StatusFlag, int StatusValue, string StatusString = "") : this()
    {
        this.CardUID = CardUID;
        this.StatusFlag = StatusFlag;
        this.StatusValue = StatusValue;
        this.StatusString = StatusString;
        OriginatingSkill = getSkillId(StatusFlag);
    }

    public ServiceCombatStatusData(JSONObject json) : this()
	{
		Map(json);
	}


	public int CardUID
	{
		get;
		set;
	}

	public string StatusFlag
	{
		get;
		set;
	}

	public int StatusValue
	{
		get;
		set;
	}

    public string StatusString
    {
        get;
        set;
    }
    
    public string OriginatingSkill
    {
        get;
        set;
    }


    override public void Map(JSONObject json)
	{
		base.Map(json);
		CardUID = JSONUtils.ToJSONInt(json, "card_uid");
		// The node's key and own integer value are passed as defaults for a missing status_flag or
		// value, so a node keyed poison holding 3 maps to flag poison, value 3.
		StatusFlag = JSONUtils.ToJSONString(json, "status_flag", json.Key);
		StatusValue = JSONUtils.ToJSONInt(json, "value", JSONUtils.OwnToJSONInt(json));
		StatusString = JSONUtils.ToJSONString(json, "status_string");
        OriginatingSkill = getSkillId(StatusFlag);
    }

    private string getSkillId(string statusFlag)
    {
        // Most flags map to themselves; attack_boost maps to rally and armor to armored; wait,
        // health, attack, the base stats, cooldown, imbued_value and unknown flags give null.
        switch(statusFlag)
        {
            case STATUS_WEAKEN:
                return STATUS_WEAKEN;
            case STATUS_POISON:
                return STATUS_POISON;
            case STATUS_ATTACK_BOOST:
                return "rally";
            case STATUS_ARMOR:
                return "armored";
            case STATUS_BARRIER:
                return STATUS_BARRIER;
            case STATUS_INSPIRE:
                return STATUS_INSPIRE;
            case STATUS_BERSERK:
                return STATUS_BERSERK;
            case STATUS_HIJACK:
                return STATUS_HIJACK;
            case STATUS_BODYGUARD:
                return STATUS_BODYGUARD;
            case STATUS_SKILL:
                return STATUS_SKILL;
            default:
                return null;
        }
    }

	public override string ToString()
	{
        return string.Format("[ServiceCombatStatusData: CardUID={0}, StatusFlag={1}, StatusValue={2}, StatusString={3} OriginatingSkill={4}]", CardUID, StatusFlag, StatusValue, StatusString, OriginatingSkill);
	}
}
