/*
 * Maps a draw entry whose JSON node is a bare number: CardUID is that node's own integer value,
 * with no named field read.
 */
using DorvaDex.Data;


public class ServiceCombatDrawData : ServiceData
{

	public int CardUID
	{
		get;
		set;
	}

	public ServiceCombatDrawData() : base()
	{
	}

	public ServiceCombatDrawData(JSONObject json) : this()
	{
		Map(json);
	}


	override public void Map(JSONObject json)
	{
		base.Map(json);
		this.CardUID = JSONUtils.OwnToJSONInt(json);
	}


	public override string ToString()
	{
		return string.Format("[ServiceCombatDrawData: CardUID={0}]", CardUID);
	}
}
