/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class CreateGuildResponse : GameServiceResponse
{
	public CreateGuildResponse (JSONObject json) : base(json)
	{
	}
}
