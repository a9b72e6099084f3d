/*
 * Maps a request reply's message, user ID, password and set ID from JSON. The set ID is read under
 * the key "set id", which contains a space.
 */
using UnityEngine;
using DorvaDex.Data;


public class ServiceRequestData : ServiceData
{

	public ServiceRequestData() : base (){ }

	public ServiceRequestData(JSONObject json) : base()
	{
		this.Map(json);
	}

	public string Message{set;get;}
	public string UserID{set;get;}
	public string Password{ set; get; }
	public int SetID { set; get; }
	
	public override void Map(JSONObject json)
	{
		base.Map(json);

		this.Message = json.ToJSONString( "message", string.Empty );
		this.UserID = json.ToJSONString("user_id", string.Empty );
		this.Password = json.ToJSONString("password", string.Empty );
		this.SetID = json.ToJSONInt( "set id", 0 );
	}
}
