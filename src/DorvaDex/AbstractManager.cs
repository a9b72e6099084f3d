using UnityEngine;
using DorvaDex.Data;

namespace DorvaDex
{
	/// <summary>
	/// Base of the framework's own managers; AbstractManagers starts them with the game's.
	/// </summary>
	public abstract class AbstractManager : MonoBehaviour, IManager
	{
		protected TManagerStatus _status;

		public TManagerStatus Status { get { return _status; } }

		public abstract void PreInit();

		public abstract void Startup();

		public abstract void Shutdown();

		public abstract void OnAPIResponse(JSONObject json);
	}
}
