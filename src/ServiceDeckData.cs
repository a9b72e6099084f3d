/*
 * A deck with its ID, name, auto-deck flag, repair window, power level, damage and repair figures,
 * card list and commander. Map fills the scalar fields from JSON, then builds cards from units and
 * the commander from its nested object.
 */
using System.Collections.Generic;
using System.Globalization;
using DorvaDex.Data;

public class ServiceDeckData : ServiceData
{
	public ServiceDeckData()
	{
		// Only this constructor starts with an empty card list; the JSON constructor leaves cards
		// to Map.
		cards = new List<ServiceDeckCardData>();
	}

	public ServiceDeckData(JSONObject json)
	{
			Map(json);
	}

	public int DeckID {get; set;}
	public bool AutoDeck {get; set;}
	public string Name {get; set;}
	public long RepairStartTime {get; set;}
	public long RepairEndTime {get; set;}
	public float PowerLevel {get;set;}
	public List<ServiceDeckCardData> cards {get;set;}
	public ServiceDeckCommanderData commander { get; set; }
	public int SquadDamage { get; set; }
	public int MaxDamage { get; set; }
	public int RepairSpeed { get; set; }
	public int RetreatDamage { get; set; }

	public override void Map(JSONObject json)
	{
		base.Map(json);

		DeckID = json.ToJSONInt("deck_id", 0);
		// True only for exactly 1; 2 or any other value gives false.
		AutoDeck = json.ToJSONInt("autodeck", 0) == 1;
		Name = json.ToJSONString("name", string.Empty);
		RepairStartTime = json.ToJSONLong("repair_start_time", 0);
		RepairEndTime = json.ToJSONLong("repair_end_time", 0);
		// Read as a string and parsed with the invariant culture, so a missing key gives 1; a
		// non-numeric value throws.
		PowerLevel = float.Parse(json.ToJSONString ("power_level", "1"), CultureInfo.InvariantCulture);
		SquadDamage = json.ToJSONInt ("squad_damage", 0);
		MaxDamage = json.ToJSONInt ("max_damage", 0);
		RepairSpeed = json.ToJSONInt ("repair_speed", 0);
		RetreatDamage = json.ToJSONInt ("retreat_damage", 0);
		// Cards and commander are replaced only when their keys exist, so a Map without them keeps
		// earlier values.
		if(json.HasField("units"))
		{
			cards = json.ToJSONList<ServiceDeckCardData>("units");
		}
		if(json.HasField ("commander"))
		{
			commander = new ServiceDeckCommanderData (json.GetField ("commander"));
		}
	}

	public override string ToString ()
	{
		return string.Format ("[ServiceDeckData: DeckID={0}, Name={1}, RepairTime={2}]", DeckID, Name, RepairEndTime);
	}
}
