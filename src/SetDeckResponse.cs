#region using

using DorvaDex.Data;

#endregion

/// <summary>
/// InvalidNameMessage is empty unless the reply has a "name_message" field.
/// </summary>
public class SetDeckResponse : GameServiceResponse
{
	public string InvalidNameMessage = string.Empty;

	public SetDeckResponse (JSONObject json) : base(json)
	{
		// If the response has a name message add it to the response message
		if (json.HasField ("name_message")) {
			
			// Prefixes the result message, for example "Failed" plus "too long" gives "Failed too
			// long".
			InvalidNameMessage = this.Response.ResultMessage;
			
			InvalidNameMessage += " " + json.ToJSONString ("name_message", string.Empty);
		}
	}
}
