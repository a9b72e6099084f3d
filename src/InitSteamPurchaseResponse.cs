/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class InitSteamPurchaseResponse : GameServiceResponse
{
	public InitSteamPurchaseResponse (JSONObject json) : base(json)
	{		
	}
}
