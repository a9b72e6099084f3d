using UnityEngine;

namespace DorvaDex
{
	/// <summary>
	/// A bool kept in PlayerPrefs under its key (as 1 or 0); reads the default until it is set.
	/// </summary>
	public class LocalPref_bool
	{
		private string _key;
		private bool _defaultValue;

		public LocalPref_bool(string key, bool defaultValue)
		{
			_key = key;
			_defaultValue = defaultValue;
		}

		public bool Value
		{
			get { return PlayerPrefs.GetInt(_key, _defaultValue ? 1 : 0) != 0; }
			set { PlayerPrefs.SetInt(_key, value ? 1 : 0); }
		}
	}
}
