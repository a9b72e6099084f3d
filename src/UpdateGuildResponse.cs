/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class UpdateGuildResponse : GameServiceResponse
{
	public UpdateGuildResponse (JSONObject json) : base(json)
	{
	}
}
