using UnityEngine;
using DorvaDex.Data;

// Generic implementation of a manager
public abstract class GameManager : MonoBehaviour, IManager 
{
	protected TManagerStatus _status;

	/// <summary>
	/// Static, so every manager shares one service client. It is created by whichever manager calls
	/// PreInit first.
	/// </summary>
	private static TyrantMobileService _service = null;
	protected static TyrantMobileService Service {  get { return _service; }  }

	public string DisplayName = "Manager";
	
	public GameManager() { 
		_status = TManagerStatus.Uninitialized;
	}

	public abstract void Startup();

	public abstract void Shutdown();


	public TManagerStatus Status {
		get { return _status;}
	}

	// optionally overridden if a manager needs to go through an early phase 
	// of initialization; creates the shared service client

	public virtual void PreInit() {
		if (_service == null) { 
			_service = new TyrantMobileService(AppInfo.SynapseServerUrl);
		}
	}

	public virtual void OnAPIResponse(JSONObject json) {}
	
	protected virtual void Awake() {
		// Each manager subscribes on its own, so every credentials update calls SetCredentials
		// once per manager on the shared client.
		Messenger.AddListener("CREDENTIALS_UPDATED", OnCredentialsUpdated);
	}

	protected virtual void OnDestroy() {
		Messenger.RemoveListener("CREDENTIALS_UPDATED", OnCredentialsUpdated);
	}

	protected virtual void OnCredentialsUpdated() {
		// This creates the client if a credentials update arrives before any PreInit.
		if (Service == null) {
			PreInit();
		}
		Service.SetCredentials(Managers.Authentication.UserID, Managers.Authentication.Password);
	}
}
