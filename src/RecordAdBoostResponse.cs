/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class RecordAdBoostResponse : GameServiceResponse
{
	public RecordAdBoostResponse (JSONObject json) : base(json)
	{		
	}
}
