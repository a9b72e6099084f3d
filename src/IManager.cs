/*
 * Manager contract that exposes a TManagerStatus and receives API responses as JSONObject.
 */
using UnityEngine;
using DorvaDex.Data;

public interface IManager
{
	TManagerStatus Status {get;}
	void PreInit();
	void Startup();
	void Shutdown();
	void OnAPIResponse(JSONObject json);
}
