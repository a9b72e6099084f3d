/*
 * Holds one card play within a turn: the played card's UID, two further card UIDs, field slot,
 * cooldown and its statuses. HasStatus and GetStatusValue scan Status linearly by flag.
 */
using System.Collections.Generic;
using DorvaDex.Data;


public class ServiceCombatPlayData : ServiceData
{


	public int CardUID
	{
		get;
		set;
	}

    public int Card1UID
    {
        get;
        set;
    }
    public int Card2UID
    {
        get;
        set;
    }
    public int FieldOrder
	{
		get;
		set;
	}
	public int Cooldown
	{
		get;
		set;
	}
	public List<ServiceCombatStatusData> Status
	{
		get;
		set;
	}

	public ServiceCombatPlayData() : base()
	{
	}

	public ServiceCombatPlayData(JSONObject json) : this()
	{
		Map(json);
	}


	override public void Map(JSONObject json)
	{
		base.Map(json);
		this.CardUID = JSONUtils.ToJSONInt(json, "card_uid");
        this.Card1UID = JSONUtils.ToJSONInt(json, "card1_uid");
        this.Card2UID = JSONUtils.ToJSONInt(json, "card2_uid");
        // Field order and cooldown default to -1, keeping a missing value apart from a real 0.
        this.FieldOrder = JSONUtils.ToJSONInt(json, "field_order", -1);
		this.Cooldown = JSONUtils.ToJSONInt(json, "cooldown", -1);
		this.Status = json.ToJSONList<ServiceCombatStatusData>("status");
	}


    public bool HasStatus(string status_id)
    {
        // A null Status list means no statuses, so HasStatus gives false and GetStatusValue gives
        // def.
        if (Status == null)
        {
            return false;
        }

        foreach (ServiceCombatStatusData status in Status)
        {
            if (status.StatusFlag == status_id)
            {
                return true;
            }
        }

        return false;
    }

    public int GetStatusValue(string status_id, int def = 0)
    {
        if (Status == null)
        {
            return def;
        }

        foreach (ServiceCombatStatusData status in Status)
        {
            // Only the first status with a matching flag counts; later duplicates are ignored, and
            // def is returned when none matches.
            if (status.StatusFlag == status_id)
            {
                return status.StatusValue;
            }
        }

        return def;
    }

    /// <summary>
    /// Private; joins each status's ToString in list order with no separator.
    /// </summary>
    string StatusText
    {
        get
        {
            string o = string.Empty;
            foreach(ServiceCombatStatusData status in Status)
            {
                o += status.ToString();
            }
            return o;
        }
    }

	public override string ToString()
	{
		return string.Format("[ServiceCombatPlayData: CardUID={0}]", CardUID);
	}
}
