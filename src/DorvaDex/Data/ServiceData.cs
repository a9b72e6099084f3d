namespace DorvaDex.Data
{
	/// <summary>
	/// Base of the classes filled from a server reply; each override reads its own fields.
	/// </summary>
	public class ServiceData
	{
		public virtual void Map(JSONObject json)
		{
		}

		/// <summary>
		/// Lets callers test an object as a bool: true when it is not null.
		/// </summary>
		public static implicit operator bool(ServiceData data)
		{
			return (object)data != null;
		}
	}
}
