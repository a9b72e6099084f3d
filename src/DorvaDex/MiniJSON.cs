using System.Collections;
using DorvaDex.Data;

namespace DorvaDex
{
	/// <summary>
	/// Decodes JSON text into plain values: Hashtable for objects, ArrayList for arrays, string,
	/// double, bool or null. Text that is not JSON gives null.
	/// </summary>
	public static class MiniJSON
	{
		public static object jsonDecode(string json)
		{
			return Decode(new JSONObject(json));
		}

		private static object Decode(JSONObject node)
		{
			switch (node.type)
			{
				case JSONObject.Type.OBJECT:
					Hashtable table = new Hashtable();
					for (int i = 0; i < node.list.Count; i++)
					{
						table[node.keys[i]] = Decode(node.list[i]);
					}
					return table;
				case JSONObject.Type.ARRAY:
					ArrayList array = new ArrayList();
					foreach (JSONObject item in node.list)
					{
						array.Add(Decode(item));
					}
					return array;
				case JSONObject.Type.STRING:
					return node.baseString;
				case JSONObject.Type.NUMBER:
					return node.n;
				case JSONObject.Type.BOOL:
					return node.b;
				default:
					return null;
			}
		}
	}
}
