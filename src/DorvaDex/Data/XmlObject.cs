namespace DorvaDex.Data
{
	/// <summary>
	/// Base of the static game data read from XML by the mappers.
	/// </summary>
	public class XmlObject
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public string Desc { get; set; }

		/// <summary>
		/// Lets callers test an object as a bool: true when it is not null.
		/// </summary>
		public static implicit operator bool(XmlObject obj)
		{
			return (object)obj != null;
		}
	}
}
