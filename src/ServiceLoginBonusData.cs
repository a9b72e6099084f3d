/*
 * Maps a login bonus calendar: its type, bonus counts, cycle and last day, and the list of daily
 * rewards. Map sorts the rewards by Day and marks as claimed each reward whose day falls within
 * the claimed count.
 */
using LanviMex;
using DorvaDex.Data;
using System.Collections.Generic;
using System.Linq;

public class ServiceLoginBonusData: ServiceData
{
    public const int CALENDAR_TYPE_MONTHLY = 1;
    public const int CALENDAR_TYPE_WEEKLY = 2;

    public ServiceLoginBonusData() { }
    public ServiceLoginBonusData(JSONObject json) 
    { 
        Map (json);
    }
        
    #region Public Members
    public int CalendarID { get; set; }
    public int Type { get; set; }
    public int NumBonuses { get; set; }
    public int NumBonusesClaimed { get; set; }
    public int CycleID { get; set; }
    public int LastDay {get; set; }
    public List<ServiceLoginBonusRewardData> Bonuses { get; set; }
    #endregion Public Members
    #region ServiceData methods

    public override void Map(JSONObject json)
    {
        base.Map(json);
        CalendarID = json.ToJSONInt("id", 0);
        Type = json.ToJSONInt("type", 0);
        NumBonuses = json.ToJSONInt("num_bonuses", 0);
        NumBonusesClaimed = json.ToJSONInt("num_bonuses_claimed", 0);
        CycleID = json.ToJSONInt("cycle_id", 0);
        LastDay = json.ToJSONInt("last_day", 0);
        Bonuses = json.ToJSONList<ServiceLoginBonusRewardData>("bonus");

        // The sort gives consumers of Bonuses the rewards in day order; the claim test below reads
        // only Day and does not depend on the order.
        Bonuses = Bonuses.OrderBy(x => x.Day).ToList();

		foreach (var bonus in Bonuses)
		{
			// Claims are counted by day number, e.g. NumBonusesClaimed 3 marks days 1 to 3 as
			// claimed and day 4 onward as unclaimed; with 0 nothing is claimed.
			bonus.IsClaimed = bonus.Day <= NumBonusesClaimed;
		}
    }
    #endregion
}
