using System.Collections.Generic;

namespace DorvaDex.Data
{
	/// <summary>
	/// Readers that map JSON values into ServiceData objects.
	/// </summary>
	public static class JSONObjectExtension_ServiceData
	{
		/// <summary>
		/// Maps each item of an array field, or each field of an object field (the item's Key then
		/// holds its name). Without a key the object's own children are mapped. An empty list when
		/// the field is missing.
		/// </summary>
		public static List<T> ToJSONList<T>(this JSONObject json, string key = null) where T : ServiceData, new()
		{
			List<T> result = new List<T>();
			JSONObject field = key == null || json == null ? json : json.GetField(key);
			if (field != null)
			{
				foreach (JSONObject item in field.list)
				{
					T data = new T();
					data.Map(item);
					result.Add(data);
				}
			}
			return result;
		}

		public static T ToJSONValue<T>(this JSONObject json, string key, T defaultValue = null) where T : ServiceData, new()
		{
			JSONObject field = json == null ? null : json.GetField(key);
			if (field == null || field.type == JSONObject.Type.NULL)
			{
				return defaultValue;
			}
			T data = new T();
			data.Map(field);
			return data;
		}
	}
}
