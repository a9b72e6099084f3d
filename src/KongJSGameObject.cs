using UnityEngine;
using System;

/// <summary>
/// Kong JS game object.
/// - Needed when porting a Unity game to sites like ArmorGames that embed the Unity game in a JS Wrapper.
/// - Extern the Kong API to make external calls to the JS API through our Unity<->JS bridge
/// - Also manages incentivized ads
/// </summary>
public class KongJSGameObject : MonoBehaviour {

	#region JS Externed Calls - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
	/// <summary>
	/// Set only by OnKongregateJSAPILoaded. Every JS call below is skipped while it is false, so
	/// nothing reaches the page before the API reports in.
	/// </summary>
	protected static bool _jsAPILoaded = false;

	/// <summary>
	/// Shows JS signin box.
	/// </summary>
	public void ShowSignIn() { CallJSFunction("showSignInBox()"); }
	
	/// <summary>
	/// Shows JS the kred purchase interface with a specified option.
	/// </summary>
	/// <param name="option">0 = Normal, 1 = Offer, 2 = Mobile, default is 0</param>
	public void ShowKredDialog(int option=0) {
		// isGuest is true from Awake until the API reports a nonzero user id, so guests never get
		// a kred dialog.
		if (!isGuest) {
			switch (option) {
			// The default label shares case 0, so any unrecognised option opens the normal dialog.
			default:
			case 0:
				CallJSFunction("showKredDialog()");
				break;
			case 1:
				CallJSFunction("showKredOfferDialog()");
				break;
			case 2:
				CallJSFunction("showKredMobileDialog()");
				break;
			}
		}
	}
	
	/// <summary>
	/// Purchases a virtual item by its identifier
	/// </summary>
	/// <param name="itemName">Item identifier.</param>
	public void PurchaseItem(string itemName) {
		if (!_jsAPILoaded) {
			OnPurchaseFail("Not initialized");
		} else {
			// Backslashes are escaped before quotes so the name cannot close the single-quoted JS
			// literal. In the other order, the backslashes added for quotes would be doubled
			// again. A null name is sent as an empty string.
			string safeName = (itemName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
			CallJSFunction("showPurchaseDialog('" + safeName + "')");
		}
	}
	
	/// <summary>
	/// Gets the list of purchasable items in game. Calls back to OnItemList when done.
	/// </summary>
	public void GetItemList() {
		// Before the API loads, the callback runs at once with an empty string, so listeners still
		// get exactly one answer.
		if (!_jsAPILoaded) {
			OnItemList(string.Empty);
		} else {
			CallJSFunction("getItemList()");
		}
	}
	
	/// <summary>
	/// Gets the list of items that the current user owns, based on the 'original_purchase' receipt data. Calls back to OnUserItems when done.
	/// </summary>
	public void GetUserItems() {
		if (!_jsAPILoaded) {
			OnUserItems(string.Empty);
		} else {
			CallJSFunction("getUserItems()");
		}
	}
	
	/// <summary>
	/// Initializes the incentivized ads.
	/// </summary>
	public void InitAds() {
		// Ads stay silently unavailable until the API has loaded.
		if (!_jsAPILoaded) {
			return;
		} else {
			CallJSFunction("initializeIncentivizedAds()");
		}
	}
	
	/// <summary>
	/// Shows an incentivized ad from Kongregate's network. Should be preceded by a call to KongregateJS::InitAds()
	/// </summary>
	public void ShowAd() {
		if (!_jsAPILoaded) {
			return;
		} else {
			CallJSFunction("showIncentivizedAd()");
		}
	}
	#endregion

	#region Events - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
	/// <summary>
	/// Purchase attempt complete event.
	/// </summary>
	public event Action<string> purchaseSuccessEvent;
	
	/// <summary>
	/// Purchase attempt failed, message is in the error message string
	/// </summary>
	public event Action<string> purchaseFailedEvent;
	
	/// <summary>
	/// Event broadcast when the Item list is updated/returned from JS side
	/// with callback data
	/// </summary>
	public event Action<string> itemsUpdatedEvent;
	
	/// <summary>
	/// Event broadcast when User Items are updated/returned from JS side
	/// </summary>
	public event Action<string> userItemsUpdatedEvent;
	
	/// <summary>
	/// Ads available event.
	/// </summary>
	public event Action<bool> adsAvailableEvent;
	
	/// <summary>
	/// Ad open event.
	/// </summary>
	public event Action adOpenEvent;
	
	/// <summary>
	/// Ad complete event.
	/// </summary>
	public event Action<bool> adCompletedEvent;
	#endregion

	#region Props - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
	public bool isGuest { get; private set; }
	public string username { get; private set; }
	public int userId { get; private set; }
	public string userToken { get; private set; }
	#endregion

	#region Lifecycle - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

	protected static KongJSGameObject _instance;
	
	public static KongJSGameObject Instance {
		get {
			return _instance;
		}
	}
	
	/// <summary>
	/// Singleton: the first instance survives scene loads, and later copies destroy themselves.
	/// </summary>
	void Awake() {
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(this.gameObject);
		} else {
			Debug.Log ("Removing Duplicate Kong JS GO");
			Destroy(this.gameObject);
		}
		this.isGuest = true;
	}
	
	void OnDestroy() {
	}
	#endregion
	
	#region External Calls - - - - - - - - - - - - - - - - - - - - - - - - - - - -

	protected static void CallJSFunction(string functionCall) {
		if (_jsAPILoaded) {
			CallJSFunction(functionCall, null);
		}
	}

	/// <summary>
	/// With a callback, the JS result is turned into a string and sent to the named method on this
	/// object through SendUnityMessage, which Init defines.
	/// </summary>
	protected static void CallJSFunction(string functionCall, string callback) {
		if (_jsAPILoaded) {
			if (string.IsNullOrEmpty(callback)) {
				Application.ExternalEval (functionCall);
			} else {
				Application.ExternalEval (
				string.Format (@"
					var value = {0};
					SendUnityMessage('{1}', String(value));", functionCall, callback));
			}
		}		
	}
	#endregion

	#region Init and JS Callbacks - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
	
	/// <summary>
	/// Calls JS FN for initializing our API, we'll recieve a callback when done.
	/// </summary>
	private void Init() {
		Debug.Log ("Trying to Init JS Kongregate API");
		// SendUnityMessage targets this object by its gameObject name, so renaming the object
		// changes where callbacks go. If kongregateUnitySupport is undefined, initAPI never runs,
		// no load callback arrives and _jsAPILoaded stays false.
		Application.ExternalEval (@"
			// Extern the JS Kongregate API

			// Utility function to send data back to Unity
			function SendUnityMessage(functionName, message) {
				console.log('SendUnityMessage: '+functionName+'('+message+')');
				kongregateUnitySupport.getUnityObject().SendMessage('" + this.gameObject.name + @"', functionName, message);
			}

			if(typeof(kongregateUnitySupport) != 'undefined') {
  				kongregateUnitySupport.initAPI('" + this.gameObject.name +  @"', 'OnKongregateJSAPILoaded');
  			};
		");
	}

	private void OnKongregateJSAPILoaded(string userInfo) {
		Debug.Log ("OnKongregateJSAPILoaded: "+userInfo);
		_jsAPILoaded = true;
		// Expects "id|name|token", for example "42|name|token". Fewer than three parts, or a
		// non-numeric id, throws here.
		string[] userParams = userInfo.Split('|');
		int userId = int.Parse(userParams[0]);
		string userName = userParams[1];
		string sessionToken = userParams[2];

		// A user id of 0 marks a guest, who is prompted to sign in.
		if (userId == 0) {
			isGuest = true;
			// show sign in
			ShowSignIn();
		} else {
			this.userId = userId;
			this.username = userName;
			this.userToken = sessionToken;
			this.isGuest = false;
		}
		// The login listener is added only after the API has loaded.
		Application.ExternalEval (@"kongregate.services.addEventListener('login', onLogin)");
	}


	// Event handlers
	// Signin Event
	private void OnKongregateUserSignedIn (string userInfo) {
		Debug.Log ("OnKongregateUserSignedIn: " + userInfo);
		// A new sign-in restarts the whole game so all state reloads for that user.
		Startup.RestartGame();
	}

	// called by JS when purchase attempt is complete. Purchase success event
	private void OnPurchaseSuccess(string receiptData) {
		// Each event is raised directly, so at least one handler must be subscribed before JS can
		// call back.
		purchaseSuccessEvent (receiptData);
	}

	// called by JS when purchase attempt fails. Purchase failed event.
	private void OnPurchaseFail(string error) {
		purchaseFailedEvent (error);
	}

	// called by JS on getItemList. Broadcasts 'itemsUpdatedEvent'
	private void OnItemList(string itemData) {
		itemsUpdatedEvent (itemData);
	}

	// called by JS on getUserItems(). Broadcasts 'userItemsUpdatedEvent'
	private void OnUserItems(string itemData) {
		userItemsUpdatedEvent (itemData);
	}

	// callback for incentivized ads status. Broadcasts 'adsAvailableEvent'
	private void OnAdsAvailable(string isAvailable) {
		// Any non-empty string counts as true, whatever its text.
		adsAvailableEvent (!string.IsNullOrEmpty (isAvailable));
	}

	// callback for ad popup opened. Broadcasts 'adOpenEvent'
	private void OnAdOpened()
	{
		adOpenEvent ();
	}

	// callback for ad completed event. Broadcasts 'adCompletedEvent'
	private void OnAdCompleted(string isCompleted)
	{
		adCompletedEvent(!string.IsNullOrEmpty (isCompleted));
	}
	#endregion
}
