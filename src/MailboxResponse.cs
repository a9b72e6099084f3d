/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class MailboxResponse : GameServiceResponse
{
	public MailboxResponse (JSONObject json) : base(json)
	{
	}
}
