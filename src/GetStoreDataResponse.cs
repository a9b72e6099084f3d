/*
 * Adds no fields; the base constructor parses the reply and checks its version.
 */
using DorvaDex.Data;

public class GetStoreDataResponse : GameServiceResponse
{	
	public GetStoreDataResponse (JSONObject json) : base(json)
	{		
	}
}
