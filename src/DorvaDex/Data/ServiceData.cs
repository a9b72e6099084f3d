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
	}
}
