using UnityEngine;
using DorvaDex.Data;
using System.Collections.Generic;
using System.Diagnostics;
#if UNITY_IOS
using Prime31;
#endif

public class KongGameObject : MonoBehaviour
{
	string mCustomStatId = "Score";
	string mCustomStatValue = "10";

	int mCustomAnalyticValue = 1;
	
	string mAuthToken;
	long mUserId;
	string mUsername;
	bool mHasKongPlus;
	bool mGuest;
	bool mRecentPurchase;
	bool mPurchaseReady;
	bool mHasGun;
	bool mInventory;
	bool mKongregateWindowOpen;

	Dictionary<string,object> mTransactionsInVerification = new Dictionary<string,object>();
	
	Stopwatch mPlayTimer;
	
	[SerializeField] private Managers managers;
	
	private bool _hasLogged;
	private static KongGameObject _instance;
    public static bool HasLogged
    {
        get { return _instance == null ? false : _instance._hasLogged; }
    }
	
	private void OnEnable() {
        if(_instance != null) {
            Destroy(gameObject);
        } else {
            _instance = this;
            DontDestroyOnLoad(gameObject);

			KongregateAPI.Settings.WebEnabled = true;
			KongregateAPI.Settings.GuildChat = true;
			KongregateAPI.Settings.DefaultPanelTransition = "slideFromLeft";
			KongregateAPI.Settings.Debug = AppInfo.DevMode;
			KongregateAPI.Settings.ButtonCalcScreenCoordinates = true;
			KongregateAPI.Settings.ApiDomain = GetAPIDomain();
			KongregateAPI.Settings.KeenProjectId = GetKeenProjectId();
			KongregateAPI.Settings.KeenWriteKey = GetKeenWriteKey();
			KongregateAPI.Settings.AppleId = GetAppleId(); 
			KongregateAPI.Settings.AdxId = GetAdxId();	
			KongregateAPI.Settings.SwrveAppId = GetSwrveAppId();
			KongregateAPI.Settings.SwrveApiKey = GetSwrveApiKey();
			KongregateAPI.Settings.AdXEnabledAndroid = true;
			KongregateAPI.Settings.SwrveConfig = new Dictionary<string, object>() {{"swrve.senderId", GetSwrveSenderId()}};
			KongregateAPI.Settings.AdjustAppToken = GetAdjustAppToken ();
			KongregateAPI.Settings.AdjustEnvironment = AppInfo.DevMode ? "sandbox" : "production";
			KongregateAPI.Settings.AdjustEventTokenMap = GetAdjustEventTokenMap ();
			
            KongregateAPI api = KongregateAPI.Initialize(GetGameId(), GetAPIKey());
			api.SetEventListener(gameObject.name, "HandleKongregateEvent");
			api.OnResume();
			
			api.Analytics.SetCommonPropsCallback(CommonPropertiesCallback);
			api.Analytics.Start();
			api.Mobile.ButtonSetNativeRendering(false);
			
			UnityEngine.Debug.Log("Install Referrer is: " + api.Analytics.GetInstallReferrer());
			
        }
	}
	
	public Dictionary<string, object> CommonPropertiesCallback() {
		Dictionary<string, object> data = new Dictionary<string, object>();

		if (Managers.Authentication != null) {
			data.Add("player_id", Managers.Authentication.UserID);
		}

		data.Add("player_age", PlayerPrefs.GetInt("user_age"));

		// Add User Data
		if (Managers.Analytics != null && Managers.Analytics.CommonFields != null)
		{
			foreach (string commonField in Managers.Analytics.CommonFields.keys) {
				string commonString = Managers.Analytics.CommonFields.ToJSONString(commonField);
				data[commonField] = commonString;
			}
		}
		
		// Add Version Info
		data["client_version"] = AppInfo.CLIENT_VERSION;
		
		return data;
	}

	private Dictionary<string, object> getPurchaseFields()
	{
		// Testing event
		Dictionary<string, object> props = new Dictionary<string, object>()
		{
			{ "hard_currency_change", 5 },
			{ "soft_currency_change", 10 },
			{ "type", "Gold Pack" },
			{ "discount_percent", 12.50 },
			{ "context_of_offer", "StoreFront" },
			{ "resources_change", new object[] {
				new Dictionary<string, object>() {
					{ "resource_type", "card" },
					{ "resource_subtype", "King of Carrots" },
					{ "resource_quantity", 1 },
					{ "source_type", "Battle Win" } },
				new Dictionary<string, object>() {
					{ "resource_type", "PvE Energy" },
					{ "resource_subtype", null },
					{ "resource_quantity", 20 },
					{ "source_type", "Card" } }
				} }
		};

		return props;
	}

	private void OnApplicationPause(bool pausing) {
		UnityEngine.Debug.Log("OnApplicationPause: " + pausing);
        KongregateAPI api = KongregateAPI.GetAPI();
		if (pausing) {
			api.OnPause();
		} else {
			api.OnResume();
			if(mKongregateWindowOpen) {
			}
		}
	}
	
	private void HandleKongregateEvent(string eventName) {
		UnityEngine.Debug.Log("HandleKongregateEvent: " + eventName);
		KongregateAPI api = KongregateAPI.GetAPI();
		
		bool restart = false;
		switch(eventName) {
		case "KONG_API_EVENT_READY": 
			UnityEngine.Debug.Log("Kongregate API is ready");
			UnityEngine.Debug.Log("Kongregate Auto props as JSON: " + api.Analytics.GetAutoPropertiesJSON());

			// Only activate once
			if(!Managers.IsReady) {
				if(api.Services.IsGuest() || api.Services.GetGameAuthToken() != null) {
					_hasLogged = true;
					Managers.Authentication.OnKongLogged();
				}
			}

			break; 
		case "KONG_API_EVENT_USER_CHANGED":
			mUserId = api.Services.GetUserId();
			mUsername = api.Services.GetUsername();
			mGuest = api.Services.IsGuest();
			mHasKongPlus = api.Services.HasKongPlus();
			UnityEngine.Debug.Log("user " + mUserId + " " + (mGuest?"is":"is not") + " a guest");

			// User updated... reset our sync client
			if(_hasLogged && mGuest && Managers.IsReady) {
				Managers.Authentication.ResetSync();
			}

			Messenger.Broadcast("MY_GUILD_UPDATED");
			break;
		case "KONG_API_EVENT_CHARACTER_TOKEN_REQUEST":
			UnityEngine.Debug.Log("Kongregate API requesting character token");
			Messenger.Broadcast("CHARACTER_TOKEN_REQUEST");
			break; 
		case "KONG_API_EVENT_NOTIFICATION_COUNT_UPDATED":
			UnityEngine.Debug.Log("Kongregate API updated notification count");
			Messenger.Broadcast("NEW_GUILD_ACTIVITY");
			break; 
		case "KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED":
			mUserId = api.Services.GetUserId();
			mAuthToken = api.Services.GetGameAuthToken();
			mGuest = api.Services.IsGuest();
			UnityEngine.Debug.Log("user " + mUserId + " " + (mGuest?"is":"is not") + " a guest");
			UnityEngine.Debug.Log("game auth has changed");

			// Re-login if we already logged in before
			if(Managers.IsReady) {
				_hasLogged = true;
				restart = true;
			}

			// Get our info for the first time
			// else if game is waiting on kong... tell the authentication manager to continue
			else if(!_hasLogged) {
				_hasLogged = true;
				Managers.Authentication.OnKongLogged();
			}
			break;
		case "KONG_API_EVENT_OPENING_KONGREGATE": 
			UnityEngine.Debug.Log("Kongregate Window is opening - pausing logic and sound");
			mKongregateWindowOpen = true;
			break;
		case "KONG_API_EVENT_CLOSED_KONGREGATE": 
			UnityEngine.Debug.Log("Kongregate Window is closed - resuming logic and sound");
			mKongregateWindowOpen = false;
			break;
		case "KONG_API_EVENT_USER_INVENTORY":
			mInventory = true;
			break;
		case "KONG_API_EVENT_SERVICE_UNAVAILABLE":
			// Service is unavailable... tell auth to continue
			if(!_hasLogged) {
				_hasLogged = true;
				Managers.Authentication.OnKongLogged();
			}

			UnityEngine.Debug.Log("Kongregate Service Unavailable");
			break;
		case "KONG_API_EVENT_RECEIPT_VERIFICATION_COMPLETED": 
			UnityEngine.Debug.Log("A receipt has finished verification");
			Dictionary<string,object> remainders = new Dictionary<string,object>();
			foreach(string key in mTransactionsInVerification.Keys) {
				string status = api.Mtx.ReceiptVerificationStatus(key);
				if(status != "PROCESSING") {
					UnityEngine.Debug.Log("Verification for "+key+" is "+status);
					GooglePurchase cart = (GooglePurchase)mTransactionsInVerification[key];
					if(status == "VALID") {
						KongregateAPI.GetAPI().Analytics.FinishPurchase("SUCCESS", cart.originalJson, getPurchaseFields());
					} else if (status == "INVALID") {
						KongregateAPI.GetAPI().Analytics.FinishPurchase("RECEIPT_FAIL", cart.originalJson, getPurchaseFields());
					}
					GoogleIAB.consumeProduct (cart.productId);
					mPurchaseReady = true;
				} else {
					UnityEngine.Debug.Log("Still waiting on verification for "+key);
					remainders[key] = mTransactionsInVerification [key];
				}
			}
			mTransactionsInVerification = remainders;
			break;
		case "KONG_API_EVENT_SWRVE_RESOURCES_UPDATED":
			UnityEngine.Debug.Log("abtest string value: " + api.Analytics.GetResourceAsString("test_resource", "string_attr", "n/a"));
			UnityEngine.Debug.Log("   abtest int value: " + api.Analytics.GetResourceAsInt("test_resource", "int_attr", 0));
			UnityEngine.Debug.Log(" abtest float value: " + api.Analytics.GetResourceAsFloat("test_resource", "float_attr", 0.0f));
			UnityEngine.Debug.Log("  abtest bool value: " + api.Analytics.GetResourceAsBool("test_resource", "bool_attr", false));
			break;
		}
		
		api.MessageReceived(eventName);
		
		if(restart) {
			Startup.RestartGame();
		}
	}
	
	private long GetGameId() {
		return AppInfo.KongAppID;
	}
	
	private string GetAPIKey() {
		return AppInfo.KongApiKey;
	}
	
	
	private string GetAPIDomain() {
		System.Type KongregateConstantsType = System.Type.GetType("KongregateConstants");
		if (KongregateConstantsType == null) {
			return "m.kongregate.com";
		} else {
			return (string)KongregateConstantsType.GetField("KONGREGATE_API_DOMAIN").GetValue(null);
		}
	}
	
	private string GetGooglePublicKey() {
		System.Type KongregateConstantsType = System.Type.GetType("KongregateConstants");
		if (KongregateConstantsType == null) {
			return "your-public-key";
		} else {
			return (string)KongregateConstantsType.GetField("KONGREGATE_GOOGLE_PUBLIC_KEY").GetValue(null);
		}
	}
	
	private string GetKeenProjectId() {
		return AppInfo.KeenId;
	}
	
	private string GetKeenWriteKey() {
		return AppInfo.KeenKey;
	}
	
	private string GetAppleId() {
		return AppInfo.AppleIDKey;
	}
	
	private string GetAdxId() {
		return AppInfo.AdxID;
	}
	
	private int GetSwrveAppId() {
		return AppInfo.SwrveId;
	}
	
	private string GetSwrveApiKey() {
		return AppInfo.SwrveKey;
	}
	
	private string GetSwrveSenderId() {
		return AppInfo.SwrveSenderID.ToString();
	}
	
	private string GetAdjustAppToken() {
		return "YOUR_ADJUST_APP_TOKEN";
	}
	
	private Dictionary<string, object> GetAdjustEventTokenMap() {
		return new Dictionary<string, object>() {
				{ "sale", "YOUR_SALE_EVENT_TOKEN" },
				{ "install", "YOUR_INSTALL_EVENT_TOKEN" },
				{ "session", "YOUR_SESSION_EVENT_TOKEN" }
		};
	}
}
