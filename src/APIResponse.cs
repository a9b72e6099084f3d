/*
 * Adds serverTime and commonFields; only the JSON constructor runs the base parsing and version
 * check.
 */
using DorvaDex.Data;

public class APIResponse : GameServiceResponse
{
	public APIResponse ()
	{
	}
	
	public APIResponse (JSONObject json) : base(json)
	{
	}

	public int serverTime { get; set; }

	public JSONObject commonFields { get; private set; }

}
