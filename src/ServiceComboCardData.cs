/*
 * Card data for a combo result: the resulting CardID plus the IDs of the two source cards, and
 * from JSON also their in-battle UIDs and any statuses. It is built from a Combo definition, from
 * three raw IDs, or mapped from JSON.
 */
using LanviMex.Data;
using DorvaDex.Data;
using System.Collections.Generic;


public class ServiceComboCardData : ServiceCardData
{

	public ServiceComboCardData() : base()
	{
	}

	public ServiceComboCardData(Combo combo, ServiceCardStatsData stats=null)
	{
		// Level is 1 unless stats are given; then Stats and Level both come from them.
		this.CardID       = combo.resultCardID;
		this.Level        = 1;
        ComboCard1ID = combo.comboCard1ID;
        ComboCard2ID = combo.comboCard2ID;
        //alter stats
        if (stats != null)
        {
            this.Stats = stats;
            this.Level = stats.Level;
        }
    }

    public ServiceComboCardData(int resultCardID, int comboCard1ID, int comboCard2ID) : base()
    {
        this.CardID = resultCardID;
        ComboCard1ID = comboCard1ID;
        ComboCard2ID = comboCard2ID;
    }

    public ServiceComboCardData(JSONObject json) : this()
	{
		this.Map(json);
	}

    public int ComboCard1UID { get; private set; }
    public int ComboCard2UID { get; private set; }
    public int ComboCard1ID { get; private set; }
    public int ComboCard2ID { get; private set; }
    public List<ServiceCombatStatusData> Status { get; private set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);
        CardID = JSONUtils.ToJSONInt(json, "card_id");
        // Source card IDs are nested under cards, while their UIDs sit at the top level.
        ComboCard1ID = JSONUtils.ToJSONInt(json.GetField("cards"), "card1");
        ComboCard2ID = JSONUtils.ToJSONInt(json.GetField("cards"), "card2");
        ComboCard1UID = JSONUtils.ToJSONInt(json, "card_uid1");
        ComboCard2UID = JSONUtils.ToJSONInt(json, "card_uid2");
        // Status stays null when the key is absent.
        if (json.HasField("status"))
        {
            Status = json.ToJSONList<ServiceCombatStatusData>("status");
        }
	}

}
