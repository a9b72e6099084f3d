/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class UnlockCommanderResponse : GameServiceResponse
{
	public UnlockCommanderResponse (JSONObject json) : base(json)
	{
	}
}
