/*
 * Reads the squad list, the slot count and the boost totals from three fields on every reply,
 * without HasField checks; the slot count falls back to 0.
 */
using DorvaDex.Data;
using System.Collections.Generic;

public class HeroSquadResponse : GameServiceResponse
{
	public List<ServiceDeckCommanderData> squad;
	public int numSlots;
	public List<ServiceHeroTrainingBoostLevelData> boostTotals;

	public HeroSquadResponse (JSONObject json) : base(json)
	{
		squad = json.ToJSONList<ServiceDeckCommanderData> ("user_hero_squad");
		numSlots = json.ToJSONInt ("max_hero_squad_slots", 0);
		boostTotals = json.ToJSONList<ServiceHeroTrainingBoostLevelData> ("user_hero_squad_bonuses");
	}	
}
