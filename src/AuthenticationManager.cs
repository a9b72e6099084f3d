/*
 * Keeps the player's account credentials in PlayerPrefs and resolves them against the server at
 * startup. Startup waits until KongGameObject.HasLogged is true, then requests the user account;
 * the response is held in _response. When the server offers a new user while credentials already
 * exist, the conflict is resolved through ConfirmSyncPopup or, with no_sync stored, by keeping the
 * stored user. FinishAuthentication adopts any new credentials and is the only place that marks
 * the manager Started.
 */
using UnityEngine;
using System.Collections;
using DorvaDex;

[AddComponentMenu("Tyrant/Managers/Authentication Manager")]
public class AuthenticationManager : GameManager
{
    private const string CONF_MSG = "We've found an existing Havoc profile linked to your {0} account." +
                                    "  Would you like to use this Havoc profile?";
    private GetUserAccountResponse _response;

    // MARK: - Parameters: -
    public string UserID
    {
        get
        {
            // Dev mode appends _debug to the key, so debug and release credentials are stored
            // apart.
            string IDKey = "user_id" + (AppInfo.DevMode ? "_debug" : string.Empty);

            if (PlayerPrefs.HasKey(IDKey))
            {
                return PlayerPrefs.GetString(IDKey);
            }
            else
            {
                return string.Empty;
            }
        }
        set
        {
            string IDKey = "user_id" + (AppInfo.DevMode ? "_debug" : string.Empty);
            PlayerPrefs.SetString(IDKey, value);
        }
    }

    public string Password
    {
        get
        {
            string IDKey = "password" + (AppInfo.DevMode ? "_debug" : string.Empty);

            if (PlayerPrefs.HasKey(IDKey))
            {
                return PlayerPrefs.GetString(IDKey);
            }
            else
            {
                return string.Empty;
            }
        }
        set
        {
            string IDKey = "password" + (AppInfo.DevMode ? "_debug" : string.Empty);
            PlayerPrefs.SetString(IDKey, value);
        }
    }

    public bool HasCredentials
    {
        // Only the user ID is checked; an empty password still counts as having credentials.
        get { return !string.IsNullOrEmpty(UserID); }
    }

    public bool NoSync
    {
        // Only the key's presence matters, not its stored value.
        get { return PlayerPrefs.HasKey("no_sync"); }
    }

    // MARK: - GameManager: -
    public override void Startup()
    {
        if (HasCredentials)
        {
            Debug.Log("authentication has credentials: " + UserID);
            Messenger.Broadcast(AuthenticationEvent.CREDENTIALS_UPDATED);
        }

        // Registers APIFields so that requests sent through SynapseServer carry the no_sync field
        // while it is set.
        SynapseServer.RegisterCommonAPIFields(APIFields);

        Messenger<string>.Broadcast(GameEvent.LOADING_EVENT, "Authenticating user...");

        StartCoroutine(StartRoutine());
    }

    IEnumerator StartRoutine()
    {
        while(!KongGameObject.HasLogged)
        {
            yield return null;
        }
        GetUserAccount();
    }

    public override void Shutdown() { _status = TManagerStatus.Shutdown; }

    // MARK: - Requests: -
    private void APIFields(WWWForm form)
    {
        if(NoSync)
        {
            form.AddField("no_sync", "no_sync");
        }        
    }

    public void ResetCredentials()
    {
        UserID = string.Empty;
        Password = string.Empty;
        // Removes every PlayerPrefs key, including no_sync, not just the credentials.
        PlayerPrefs.DeleteAll();
        Messenger.Broadcast(AuthenticationEvent.CREDENTIALS_UPDATED);
    }

    // MARK: - API calls: -
    public void GetUserAccount()
    {
        StartCoroutine(Service.GetUserAccount(OnUserAccount));
    }

    // MARK: - API responses: -
    private void OnUserAccount(GetUserAccountResponse response)
    {
        Debug.Log("user account received result: " + response.Response.Result);
        _response = response;
        Managers.Analytics.logCortexEvent("tutorial", "0", "1");

        // A new user from the server plus existing local credentials means two accounts conflict;
        // otherwise any new user is adopted directly.
        if (_response.NewUser.Length > 0 && HasCredentials)
        {
            if(NoSync)
            {
                OnConfirmNo();
            }
            else
            {
                Managers.Popup.Load<ConfirmSyncPopup>().Init(_response).Show();
            }
        }
        else
        {
            FinishAuthentication();
        }
    }


	public void OnConfirmYes()
	{
		FinishAuthentication();
	}

	public void OnConfirmNo()
	{
		// Clearing NewUser makes FinishAuthentication keep the stored credentials, and StopSync
		// stops the choice from being asked again.
		_response.NewUser = string.Empty;
        StopSync();		
		FinishAuthentication();
	}

    public void StopSync()
    {
        PlayerPrefs.SetInt("no_sync", 1);
    }

    public void ResetSync()
    {
         PlayerPrefs.DeleteKey("no_sync");
    }

	public void FinishAuthentication()
	{
		// Requires OnUserAccount to have run first, since _response is set only there.
		if (_response.NewUser.Length > 0)
		{
			UserID = _response.NewUser;
			Password = _response.NewPassword;
			Debug.Log("new user id: " + UserID);
		}

        if (_response.UseStaging)
        {
            AppInfo.EnableStagingMode(true);
        }

		Messenger.Broadcast(AuthenticationEvent.CREDENTIALS_UPDATED);		
		_status = TManagerStatus.Started;

        // Skips the tutorial for a new user on an existing install.
        if (_response.NewUser.Length > 0 && !_response.IsNewInstall)
        {
            // New user means they either lost their credentials or their user has never been synced
            // In that case tutorial should not run
            Managers.Player.TutorialSetting = 1;
        }

        Managers.Analytics.logCortexEvent("tutorial", "0", "5");
	
	}

    public void OnKongLogged()
    {
    }
}
