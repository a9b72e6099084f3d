using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DorvaDex
{
	/// <summary>
	/// Client of the game's HTTP API: each call POSTs its args, the registered common fields and the
	/// credentials to serverUrl + "api.php?message=" + the call's name.
	/// </summary>
	public class SynapseServer
	{
		private static List<Action<WWWForm>> _commonFields = new List<Action<WWWForm>>();

		private string _serverUrl;
		private string _userID;
		private string _password;

		public SynapseServer(string serverUrl)
		{
			_serverUrl = serverUrl;
		}

		/// <summary>
		/// A callback of a method already registered replaces the earlier one, so a restarted manager
		/// does not add its fields twice.
		/// </summary>
		public static void RegisterCommonAPIFields(Action<WWWForm> callback)
		{
			_commonFields.RemoveAll(x => x.Method == callback.Method);
			_commonFields.Add(callback);
		}

		public void SetCredentials(string userID, string password)
		{
			_userID = userID;
			_password = password;
		}

		public WWW CallAPI(string apiName, Hashtable args)
		{
			WWWForm form = new WWWForm();
			if (args != null)
			{
				foreach (DictionaryEntry arg in args)
				{
					form.AddField(arg.Key.ToString(), arg.Value is bool ? ((bool)arg.Value ? "1" : "0") : Convert.ToString(arg.Value, CultureInfo.InvariantCulture));
				}
			}
			foreach (Action<WWWForm> addFields in _commonFields)
			{
				addFields(form);
			}
			form.AddField("user_id", _userID);
			form.AddField("password", _password);
			return new WWW(_serverUrl + "api.php?message=" + apiName, form);
		}
	}
}
