/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class SetGuildSettingsResponse : GameServiceResponse
{
	public SetGuildSettingsResponse (JSONObject json) : base(json)
	{
	}
}
