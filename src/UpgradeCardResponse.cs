/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class UpgradeCardResponse : GameServiceResponse
{
	public UpgradeCardResponse (JSONObject json) : base(json)
	{
	}	
}
