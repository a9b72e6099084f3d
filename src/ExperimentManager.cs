/*
 * Keeps experiment variables from the server as strings and replaces the whole set whenever an API
 * response carries a "variables" field; callers read them by key and pass their own defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using DorvaDex.Data;

public class ExperimentManager : GameManager
{
	Dictionary<string, string> variables;

	public ExperimentManager() {
		variables = new Dictionary<string, string>();
	}
	
	public override void Startup() 
	{
		_status = TManagerStatus.Started;
	}

	public override void Shutdown() 
	{
		_status = TManagerStatus.Shutdown;
	}

	public override void OnAPIResponse(JSONObject response) 
	{
		if (response.HasField("variables")) {
			variables.Clear();
			JSONObject json = response.GetField("variables");
			foreach (JSONObject variable in json.list) {
				// Dictionary.Add throws if the list repeats a key.
				variables.Add(variable.Key, "" + variable.ToString());
				UnityEngine.Debug.Log("Experiment variable: " + variable.Key + "=" + variable.ToString());
			}
		}
	}

	public string getVariableString(string key, string def = null) {
		if (variables.ContainsKey(key)) {
			return variables[key];
		} else {
			return def;
		}
	}

	/// <summary>
	/// A missing or empty value returns def, but text that will not parse returns 0: "abc" with def
	/// 5 gives 0, because TryParse overwrites ret.
	/// </summary>
	public int getVariableInt(string key, int def = 0) { 
		string value = getVariableString(key);
		int ret = def;
		if (!string.IsNullOrEmpty(value)) { 
			int.TryParse(value, out ret);
		}
		return ret;
	}
}
