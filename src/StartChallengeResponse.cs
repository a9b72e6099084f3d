/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class StartChallengeResponse : GameServiceResponse
{
	public StartChallengeResponse (JSONObject json) : base(json)
	{
	}
}
