/*
 * Parses a call-to-action target from service JSON: a type string and an id.
 */
using UnityEngine;
using DorvaDex.Data;

public class ServiceCallToActionData : DorvaDex.Data.ServiceData
{
	/// <summary>
	/// Callers can compare ActionType against these two type values; when the "type" key is
	/// missing, Map reads it with EVENT_TYPE as the fallback.
	/// </summary>
	public const string EVENT_TYPE = "event";
	public const string STORE_TYPE = "store";

	public string ActionType;
	public int ActionId;

	public ServiceCallToActionData() 
	{
	}

	public ServiceCallToActionData(DorvaDex.Data.JSONObject json) 
	{
		Map(json);
	}

	public override void Map(DorvaDex.Data.JSONObject json) 
	{
		base.Map(json);
		ActionType = DorvaDex.Data.JSONUtils.ToJSONString(json, "type", EVENT_TYPE);
		ActionId = DorvaDex.Data.JSONUtils.ToJSONInt(json, "id", 0);
	}
}
