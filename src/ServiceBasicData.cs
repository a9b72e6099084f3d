/*
 * Holds the common envelope of every service reply: a timestamp, a version, a success flag and
 * result messages. ResultMessage turns the messages into one display string.
 */
using UnityEngine;
using System.Collections.Generic;
using LanviMex.Data;
using LanviMex.Utils;
using DorvaDex.Data;

/// <summary>
/// Base class for the deserialization of GameService data
/// </summary>
public class ServiceBasicData : ServiceData
{
	public ServiceBasicData() { }
	public ServiceBasicData(JSONObject json)
	{
		Map(json);
	}
	public string TimeStamp { get; set; }
	public string Version { get; set; }
	public bool Result { get; set; }
	public List<string> ResultMessages { get; set; }
	/// <summary>
	/// Empty or null gives an empty string. Exactly two entries are read as text plus localization
	/// key: ["Not enough gold", "err_gold"] looks up "Strings/err_gold" with the text as fallback.
	/// Any other count is joined with no separator.
	/// </summary>
	public string ResultMessage { 
		get { 
			if (ResultMessages == null || ResultMessages.Count == 0)
				return string.Empty;
			string message = string.Empty;
			if (ResultMessages.Count == 2)
			{
				return LocalizationUtil.getLocalizedString("Strings/" + ResultMessages[1], ResultMessages[0]);
			}

			foreach (string s in ResultMessages)
			{
				message += s;
			}
			return message;
		}
	}

	public override void Map(JSONObject json)
	{
		base.Map (json);
		TimeStamp = json.ToJSONString ("time", string.Empty);
		Version = json.ToJSONString ("version", string.Empty);
		// Result counts as success when the field is absent.
		Result = json.ToJSONBool ("result", true);
		ResultMessages = json.ToJSONStringList("result_message");

        if (json.HasField("invalid_credentials"))
        {
            // An invalid-credentials flag replaces Version with a marker string.
            Version = "INVALID CREDENTIALS";
        }
	}
}
