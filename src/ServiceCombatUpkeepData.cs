/*
 * Upkeep entry type that adds nothing to ServiceCombatActionData: both constructors and Map defer
 * to the base class.
 */
using DorvaDex.Data;




public class ServiceCombatUpkeepData : ServiceCombatActionData
{

	public ServiceCombatUpkeepData() : base()
	{
	}


	public ServiceCombatUpkeepData(JSONObject json) : base(json)
	{
	}


	override public void Map(JSONObject json)
	{
		base.Map(json);
	}

}
