/*
 * Boost values for one level, read from JSON; gold, card and token are kept as strings, with an
 * empty string when a key is absent and level 0.
 */
using System;
using DorvaDex.Data;

[Serializable]
public class ServiceDropBoostData : ServiceData
{
	public ServiceDropBoostData()
	{

	}

	public ServiceDropBoostData(JSONObject json)
	{
			Map(json);
	}

	public int Level {get;set;}
	public string Gold {get;set;}
	public string Card {get;set;}
	public string Token {get;set;}

	public override void Map(JSONObject json)
	{
		base.Map(json);

		Level = json.ToJSONInt("level", 0);
		Gold = json.ToJSONString("gold", string.Empty);
		Card = json.ToJSONString("card", string.Empty);
		Token = json.ToJSONString("token", string.Empty);
  }
}
