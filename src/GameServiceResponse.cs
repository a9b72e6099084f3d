using System;
using DorvaDex.Data;

/// <summary>
/// Base for every server reply; it parses the result fields and the request echo.
/// </summary>
public class GameServiceResponse
{
	public GameServiceResponse ()
	{
	}

	public GameServiceResponse (JSONObject json)
	{
		Response = new ServiceBasicData (json);
		Request = new ServiceRequestData (json);

		// Make sure the version check happens as soon as we get a version from the server
		if(Managers.Initialization != null)
			Managers.Initialization.CheckVersion (Response.Version);
		
	}

	public ServiceBasicData Response { get; set; }
	public ServiceRequestData Request { get; set; }
}
