namespace DorvaDex.Data
{
	/// <summary>
	/// Waits for a server reply that carries Field; DataManager calls Respond while IsListening.
	/// </summary>
	public abstract class APIResponseListener
	{
		public string Field { get; set; }
		public bool IsListening { get; set; }

		public abstract void Respond();
	}
}
