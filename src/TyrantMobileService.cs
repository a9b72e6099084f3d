/*
 * Wraps a remote game server as a set of coroutines. Each public request method packs its
 * arguments into a Hashtable under server-side key names and passes an endpoint name to
 * callAPI<T>, which sends it through the one SynapseServer built in the constructor. callAPI<T>
 * polls the request once per frame and raises slow-network notices. It then checks the reply with
 * IsResponseValid, parses it as JSON and hands it to AbstractManagers.DispatchAPIResponse, and if
 * a callback was given it builds the typed response and invokes the callback. Because callAPI<T>
 * is an iterator, nothing is sent until the returned IEnumerator is run, for example as a Unity
 * coroutine, but the argument table is already built when a wrapper returns. The two LogEvent
 * overloads skip that path and only validate the reply.
 */
using UnityEngine;
using System.Collections;
using DorvaDex;
using DorvaDex.Data;

/// <summary>
/// Every request method goes through the single _server instance, so credentials passed to
/// SetCredentials reach the same object that later sends the calls.
/// </summary>
public class TyrantMobileService : IGameService
{
	SynapseServer _server = null;
	string _serverUrl;
	string _userID;
	string _password;
	
	/// <summary>
	/// Creates the server object without credentials; SetCredentials can supply them afterwards.
	/// </summary>
	public TyrantMobileService(string url)
	{
		_serverUrl = url;
		_server = new SynapseServer (url);
	}
	
	/// <summary>
	/// Same as the one-argument constructor plus credentials; _server is assigned before
	/// SetCredentials runs, which is required because SetCredentials dereferences it.
	/// </summary>
	public TyrantMobileService(string url, string userID, string password)
	{
		_serverUrl = url;
		_server = new SynapseServer (url);
		SetCredentials(userID, password);
	}
	
	/// <summary>
	/// Forwards the credentials to the server first, then keeps local copies; calling it again
	/// replaces them on the same server object rather than creating a new one.
	/// </summary>
	public void SetCredentials(string userID, string password)
	{
		_server.SetCredentials(userID, password);
		this._userID = userID;
		this._password = password;
	}
	
	/// <summary>
	/// Returns false and broadcasts exactly one message when the reply is unusable; callers stop
	/// there, so no JSON parsing, dispatch or callback happens for a rejected reply.
	/// </summary>
	private bool IsResponseValid(WWW www)
	{
		// The transport error is checked first, so a request that failed is reported only as
		// CONNECTION_WWW_ERROR even if some body text arrived.
		if (www.error != null)
		{
			Messenger<string>.Broadcast("CONNECTION_WWW_ERROR", www.error);
			return false;
		}
		
		// Catches both a null and a zero-length body; a body of whitespace or malformed JSON
		// passes this check and goes on to the JSON parser.
		if (string.IsNullOrEmpty(www.text))
		{
			Messenger<string>.Broadcast("CONNECTION_BAD_RESPONSE", www.text);
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// T must be GameServiceResponse or a subclass that has a constructor taking a JSONObject,
	/// because the response object is created by reflection further down; the callback runs at most
	/// once, and never when the reply is rejected.
	/// </summary>
	public IEnumerator callAPI<T>(string apiName, Hashtable args, System.Action<T> callback) where T : GameServiceResponse
	{    
		// The request starts only when the coroutine first advances, not when a wrapper such as
		// InitGame returns this iterator.
		WWW www = _server.CallAPI(apiName, args);
		
		// Time.time is scaled game time, so while Time.timeScale is zero the elapsed time does not
		// grow and the slow-network notice cannot fire.
		float startTime = Time.time;
		bool slow = false;
		
		// Stops waiting as soon as the request finishes or reports an error, whichever comes
		// first; an error ends the wait even if isDone is still false.
		while (!www.isDone && string.IsNullOrEmpty(www.error))
		{
			// The slow check runs only when player config is loaded and SlowNetworkTime is
			// positive, and the slow flag makes NETWORK_SLOW fire at most once per request.
			// Example: with SlowNetworkTime 3 and a reply after 5 seconds, NETWORK_SLOW is sent on
			// the first frame past 3 seconds.
			if (Managers.Player != null && Managers.Player.ConfigData != null && Managers.Player.ConfigData.SlowNetworkTime > 0 && slow == false)
			{
				if (Time.time - startTime > Managers.Player.ConfigData.SlowNetworkTime)
				{
					slow = true;
					Messenger.Broadcast("NETWORK_SLOW");
				}
			}
			
			// Yields null to wait one frame between polls.
			yield return null;
		}
		
		// Pairs with NETWORK_SLOW, so it is sent only for requests that crossed the threshold, and
		// it is sent before validation, so listeners get it even when the reply then turns out to
		// be an error.
		if (slow) Messenger.Broadcast("NETWORK_NORMAL");
		
		// On a rejected reply the coroutine ends silently for the caller: the callback is not
		// invoked, and the only signal is the broadcast from IsResponseValid.
		if (!IsResponseValid(www))
		{
			yield break;
		}
		
		JSONObject json = new JSONObject(www.text);
		// Every valid reply is dispatched to the managers before any typed handling, including
		// calls made with a null callback, so shared game state is updated whether or not anyone
		// listens.
		AbstractManagers.DispatchAPIResponse(json);

		// The failure popup and warning live inside this branch, so a call with no callback never
		// shows the server's failure message.
		if (callback != null)
		{
			// Reflection looks for a constructor of T taking one JSONObject argument; if T has
			// none, this throws at runtime rather than failing to compile.
			T response = (T)System.Activator.CreateInstance(typeof(T), new object[] { json });

			// A failed result shows a popup only when ResultMessage is not the empty string, but
			// it always logs a warning, and the callback is still invoked below so the caller can
			// react to the failure.
			if (!response.Response.Result)
			{
				if (response.Response.ResultMessage != string.Empty)
					Managers.Popup.Message(response.Response.ResultMessage);
				Debug.LogWarning(response.Response.ResultMessage);
			}
		
			// The callback receives the response whether Result is true or false; callers must
			// check Response.Result themselves.
			callback(response);
		}
	}

	/// <summary>
	/// Untyped convenience overload; with the default null callback it sends the request and
	/// dispatches the reply but creates no typed response.
	/// </summary>
	public IEnumerator callAPI(string apiName, Hashtable args, System.Action<APIResponse> callback = null)
	{
		return this.callAPI<APIResponse>(apiName, args, callback);
	}
	
	public IEnumerator InitGame(System.Action<InitResponse> callback)
	{
		Hashtable args = new Hashtable();
		// InitGame sends an empty table while UpdateGame sends null; both replies are parsed into
		// InitResponse.
		return this.callAPI<InitResponse>("init", args, callback);
	}

	public IEnumerator UpdateGame(System.Action<InitResponse> callback)
	{
		return this.callAPI<InitResponse>("update", null, callback);
	}

	public IEnumerator SetUserFlag(string flag, int value, System.Action<SetUserFlagResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("flag", flag);
		args.Add("value", value);
		return this.callAPI<SetUserFlagResponse>("setUserFlag", args, callback);
	}

	public IEnumerator SetUserName(string name, System.Action<SetUserNameResponse> callback = null)
	{
		Hashtable args = new Hashtable();
		args.Add("name", name);
		return this.callAPI<SetUserNameResponse>("setUserName", args, callback);
	}

	public IEnumerator SetUserAge(int age, System.Action<SetUserAgeResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("age", age);
		return this.callAPI<SetUserAgeResponse>("setAge", args, callback);
	}

	public IEnumerator SetTutorialPackSelected(int packID, System.Action<SetTutorialPackResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("pack_id", packID);
		return this.callAPI<SetTutorialPackResponse>("selectStarterPack", args, callback);
	}

	public IEnumerator SkipTutorial(System.Action<SkipTutorialResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<SkipTutorialResponse>("skipTutorial", args, callback);
	}

	public IEnumerator RecordAdBoost(System.Action<RecordAdBoostResponse> callback)
	{
		return this.callAPI<RecordAdBoostResponse>("recordAdBoost", null, callback);
	}

	public IEnumerator GetBoostLevel(System.Action<GetBoostLevelResponse> callback)
	{
		return this.callAPI<GetBoostLevelResponse>("getBoostLevel", null, callback);
	}

	public IEnumerator GetUserAccount(System.Action<GetUserAccountResponse> callback)
	{
		Hashtable args = new Hashtable();
		// Device model and OS string are sent on every account request, taken from Unity's
		// SystemInfo.
		args.Add("device_type", SystemInfo.deviceModel);
		args.Add("os_version", SystemInfo.operatingSystem);

		KongregateAPI api = KongregateAPI.GetAPI();
		// kong_vars is added only when the KongregateAPI object exists, reports ready and the
		// player is not a guest; in every other case the request goes out with just the two device
		// fields.
		if (api != null && api.IsReady() && api.Services.IsGuest() == false)
		{
			args.Add("kong_vars", api.Analytics.GetAutoPropertiesJSON());			
		}
		
		return this.callAPI<GetUserAccountResponse>("getUserAccount", args, callback);
	}
	
	public IEnumerator GetUserProfile(int UserID, System.Action<GetUserProfileResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("target_user_id", UserID);
		return this.callAPI<GetUserProfileResponse>("getUserProfile", args, callback);
	}

	public IEnumerator GetVersionNumber(System.Action<GetVersionResponse> callback)
	{
		return this.callAPI<GetVersionResponse>("getVersionNumber", null, callback);
	}
	
	public IEnumerator GetUserData(System.Action<APIResponse> callback = null)
	{
		return this.callAPI<APIResponse>("getUserData", null, callback);
	}
	
	/// <summary>
	/// Sends the event without the callAPI path: no slow-network notices, no JSON parsing, no
	/// dispatch to managers and no callback, only the validity check with its error broadcasts.
	/// </summary>
	public IEnumerator LogEvent(string eventName, string subcat, string item_id)
	{
		Hashtable args = new Hashtable();
		args.Add("category", eventName);
		args.Add("sub_category", subcat);
		args.Add("item_id", item_id);
		WWW www = _server.CallAPI("recordEvent", args);
		// Yielding the WWW suspends the coroutine until the download finishes instead of polling
		// every frame as callAPI<T> does.
		yield return www;
		if (!IsResponseValid(www))
		{
			yield break;
		}
	}
	
	/// <summary>
	/// Because this is an iterator method, category is added to the caller's table only when the
	/// coroutine first runs. The caller's Hashtable is modified in place, and Hashtable.Add throws
	/// if it already holds a category key, so the same table cannot be reused for a second
	/// LogEvent.
	/// </summary>
	public IEnumerator LogEvent(string eventName, Hashtable args)
	{
		args.Add("category", eventName);
        WWW www = _server.CallAPI("recordEvent", args);
        yield return www;
        if (!IsResponseValid(www))
        {
            yield break;
        }

	}
	
	public IEnumerator StartMission(int missionID, System.Action<StartMissionResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("mission_id", missionID);
		return this.callAPI<StartMissionResponse> ("startMission", args, callback);
	}
	
	public IEnumerator ForfeitBattle(System.Action<PlayCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<PlayCardResponse> ("forfeitBattle", args, callback);
	}
	
	/// <summary>
	/// card_uid2 is sent only when cardUID2 is positive, so passing 0 or a negative value means a
	/// single-card play.
	/// </summary>
	public IEnumerator PlayCard (int hostID, long battleID, int cardUID, int cardUID2, System.Action<PlayCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("host_id", hostID);
		args.Add ("battle_id", battleID);
		args.Add ("card_uid", cardUID);
		if (cardUID2 > 0)
			args.Add ("card_uid2", cardUID2);
		return this.callAPI<PlayCardResponse> ("playCard", args, callback);
	}

	/// <summary>
	/// Takes the same arguments and key names as PlayCard but targets the playBattlefieldCard
	/// endpoint.
	/// </summary>
	public IEnumerator PlayCard_BattlefieldCombos (int hostID, long battleID, int cardUID, int cardUID2, System.Action<PlayCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("host_id", hostID);
		args.Add ("battle_id", battleID);
		args.Add ("card_uid", cardUID);
		if (cardUID2 > 0)
			args.Add ("card_uid2", cardUID2);
		return this.callAPI<PlayCardResponse> ("playBattlefieldCard", args, callback);
	}

	public IEnumerator SkipPlayCard (int hostID, long battleID, System.Action<PlayCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("host_id", hostID);
		args.Add ("battle_id", battleID);
		// A skip goes to the same playCard endpoint as a normal play, with skip set to true and no
		// card keys.
		args.Add ("skip", true);
		return this.callAPI<PlayCardResponse> ("playCard", args, callback);
	}

	public IEnumerator GetAutoDeck (System.Action<AutoDeckResponse> callback)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<AutoDeckResponse> ("getAutoDeck", args, callback);
	}

	public IEnumerator GetDiscoveredCards (System.Action<DiscoveredCardsResponse> callback)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<DiscoveredCardsResponse> ("getDiscoveredCards", args, callback);
	}

	public IEnumerator SetDeckCards (int deckID, int commanderIndex, System.Collections.Generic.List<int> cards, System.Action<SetDeckResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add("deck_id", deckID);
		args.Add("commander_index", commanderIndex);
		// Joins the ids into a bracketed, comma-separated string; the separator check works
		// because idStr is non-empty after the first id is appended. Example: cards {5, 12, 7}
		// become "[5,12,7]", and an empty list becomes "[]".
		string idStr = string.Empty;
		foreach (int unitID in cards)
		{
			idStr += (idStr == string.Empty) ? string.Empty : ",";
			idStr += unitID;
		}
		idStr = "[" + idStr + "]";
		args.Add("units", idStr);
		return this.callAPI<SetDeckResponse> ("setDeckUnits", args, callback);
	}

	public IEnumerator SetDeckName (int deckID, string deckName, System.Action<SetDeckResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add("deck_id", deckID);
		args.Add("name", deckName);
		return this.callAPI<SetDeckResponse> ("setDeckName", args, callback);
	}

	public IEnumerator SetDeckCommander (int deckID, int commanderID, System.Action<SetDeckResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add("deck_id", deckID);
		args.Add("commander_id", commanderID);
		return this.callAPI<SetDeckResponse> ("setDeckCommander", args, callback);
	}

	public IEnumerator SetAutoDeck (int deckID, bool autoDeck, System.Action<SetDeckResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add("deck_id", deckID);
		// The bool is sent as 1 or 0 rather than as true or false.
		args.Add("value", autoDeck ? 1 : 0);
		return this.callAPI<SetDeckResponse> ("setAutoDeck", args, callback);
	}

	public IEnumerator SetActiveDeck (int deckID, System.Action<SetDeckResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add("deck_id", deckID);
		return this.callAPI<SetDeckResponse> ("setActiveDeck", args, callback);
	}

	/// <summary>
	/// With a target_level key the server is told the level to reach; the overload below sends only
	/// unit_index.
	/// </summary>
	public IEnumerator UpgradeCard (int unitIndex, int targetLevel, System.Action<UpgradeCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("unit_index", unitIndex);
		args.Add ("target_level", targetLevel);
		return this.callAPI<UpgradeCardResponse> ("upgradeUnit", args, callback);
	}

	public IEnumerator UpgradeCard (int unitIndex, System.Action<UpgradeCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("unit_index", unitIndex);
		return this.callAPI<UpgradeCardResponse> ("upgradeUnit", args, callback);
	}

	/// <summary>
	/// Uses the same arguments as UpgradeCard but calls buyUpgradeUnit, and both overloads differ
	/// only in whether target_level is sent.
	/// </summary>
	public IEnumerator InstantUpgradeCard (int unitIndex, int targetLevel, System.Action<UpgradeCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("unit_index", unitIndex);
		args.Add ("target_level", targetLevel);
		return this.callAPI<UpgradeCardResponse> ("buyUpgradeUnit", args, callback);
	}

	public IEnumerator InstantUpgradeCard (int unitIndex, System.Action<UpgradeCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("unit_index", unitIndex);
		return this.callAPI<UpgradeCardResponse> ("buyUpgradeUnit", args, callback);
	}
	
	public IEnumerator SalvageCard(int unitIndex, System.Action<SalvageCardResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("unit_index", unitIndex);
		return this.callAPI<SalvageCardResponse>("salvageUnit", args, callback);
	}
	
	public IEnumerator SalvageCards(int[] unitIndices, System.Action<SalvageCardResponse> callback)
	{
		Hashtable args = new Hashtable();
		// Converts each index to text and joins with commas. Example: {3, 9} gives "[3,9]", an
		// empty array gives "[]", and a null array throws inside Array.ConvertAll before any
		// request is built.
		string idStr = string.Join(",", System.Array.ConvertAll<int, string>(unitIndices, System.Convert.ToString));
		args.Add("units", "[" + idStr + "]");
		return this.callAPI<SalvageCardResponse>("salvageUnitList", args, callback);
	}

	public IEnumerator FuseCard (int fusionId, int unitIndex1, int unitIndex2, System.Action<FuseCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("fusion_id", fusionId);
		// Exactly two components are sent. Example: indices 4 and 11 give "[4,11]".
		args.Add ("components", "[" + unitIndex1 + "," + unitIndex2 + "]");
		return this.callAPI<FuseCardResponse> ("startFusion", args, callback);
	}
	
	public IEnumerator CraftMythicCard (int cardID, System.Action<CraftMythicResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("card_id", cardID);
		return this.callAPI<CraftMythicResponse> ("craftMythicCard", args, callback);
	}

	public IEnumerator ResearchCombo (int card1Id, int card2Id, int slotIndex, System.Action<ResearchComboResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("card1", card1Id);
		args.Add ("card2", card2Id);
		args.Add ("slot_index", slotIndex);
		return this.callAPI<ResearchComboResponse> ("researchCombo", args, callback);
	}

	/// <summary>
	/// Sends the same three keys as ResearchCombo to buyResearch, but its reply is parsed as
	/// CompleteResearchResponse rather than ResearchComboResponse.
	/// </summary>
	public IEnumerator InstantResearchCombo (int card1Id, int card2Id, int slotIndex, System.Action<CompleteResearchResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("card1", card1Id);
		args.Add ("card2", card2Id);
		args.Add ("slot_index", slotIndex);
		return this.callAPI<CompleteResearchResponse> ("buyResearch", args, callback);
	}

	public IEnumerator CompleteResearch (int taskIndex, System.Action<CompleteResearchResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("task_index", taskIndex);
		return this.callAPI<CompleteResearchResponse> ("completeResearch", args, callback);
	}
	
	/// <summary>
	/// TutorialRushResearch, RushResearch and AdRushResearch all send only task_index and differ
	/// just in endpoint and response type.
	/// </summary>
	public IEnumerator TutorialRushResearch(int taskIndex, System.Action<RushComboResearchResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("task_index", taskIndex);
		return this.callAPI<RushComboResearchResponse>("tutorialRushComboResearch", args, callback);
	}

	public IEnumerator RushResearch(int taskIndex, System.Action<RushComboResearchResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("task_index", taskIndex);
		return this.callAPI<RushComboResearchResponse>("speedUpResearch", args, callback);
	}

	public IEnumerator AdRushResearch(int taskIndex, System.Action<AdRushResearchResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("task_index", taskIndex);
		return this.callAPI<AdRushResearchResponse>("triggerResearchAd", args, callback);
	}
	
	public IEnumerator UnlockCommander(int CardID, System.Action<UnlockCommanderResponse> callback)
	{
		Hashtable args = new Hashtable();
		// The CardID argument is sent under the hero_id key.
		args.Add("hero_id", CardID);
		return this.callAPI<UnlockCommanderResponse>("buyHero", args, callback);
	}

	public IEnumerator TutorialGiveUpgradeCard(System.Action<TutorialGiveUpgradeCardResponse> callback)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<TutorialGiveUpgradeCardResponse> ("tutorialGiveUpgradeCard", args, callback);
	}

	public IEnumerator GetStoreData(System.Action<GetStoreDataResponse> callback)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<GetStoreDataResponse> ("getStoreData", args, callback);
	}

	public IEnumerator BuyStoreItem (int itemId, int expectedCost, bool isPremium, System.Action<BuyStoreItemResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("item_id", itemId);
		args.Add ("expected_cost", expectedCost);
		// isPremium true maps to cost_type 1 and false maps to 2; expected_cost is passed through
		// unchanged.
		args.Add ("cost_type", isPremium ? 1 : 2);
		return this.callAPI<BuyStoreItemResponse> ("buyStoreItem", args, callback);
	}

	/// <summary>
	/// The callback is optional; with null the reply is still dispatched to the managers, but no
	/// failure popup appears.
	/// </summary>
	public IEnumerator RechargeEnergy (System.Action<BuyStoreItemResponse> callback = null)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<BuyStoreItemResponse> ("rechargeEnergy", args, callback);
	}

	public IEnumerator RechargeStamina(System.Action<BuyStoreItemResponse> callback = null)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<BuyStoreItemResponse> ("rechargeStamina", args, callback);
	}

	public IEnumerator BuyBoxDiscount (int itemId, int discountId, System.Action<BuyStoreItemResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("item_id", itemId);
		args.Add ("discount_id", discountId);
		return this.callAPI<BuyStoreItemResponse> ("buyBoxDiscount", args, callback);
	}
	
	public IEnumerator InitSteamPurchase(string package_id, string steam_id, string language, string currency, System.Action<InitSteamPurchaseResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("package_id", package_id);
		args.Add ("steam_id", steam_id);
		args.Add ("language", language);
		args.Add ("currency", currency);
		return this.callAPI<InitSteamPurchaseResponse>("initSteamPurchase", args, callback);
	}
	
	public IEnumerator VerifyPurchaseKong(string platform, string receiptData, string authToken, System.Action<VerifyPurchaseResponse> callback)
	{
		//receiptID, id_list
		string[] data = receiptData.Split(','); 
		
		// receiptData must contain at least one comma: the part before it becomes receipt_data and
		// the part after it becomes id_list. Without a comma, data[1] throws
		// IndexOutOfRangeException, and any text after a second comma is dropped. Example:
		// "r1,a,b" sends receipt_data "r1" and id_list "a".
		Hashtable args = new Hashtable();
		args.Add ("platform", platform);
		args.Add ("receipt_data", data[0]);
		args.Add ("id_list", data[1]);
        args.Add ("kong_auth_token", authToken);
		return this.callAPI<VerifyPurchaseResponse>("verifyPurchase", args, callback);
	}

	/// <summary>
	/// This overload and the next one hit the same verifyPurchase endpoint; the second one adds a
	/// signature key alongside the receipt.
	/// </summary>
	public IEnumerator VerifyPurchase(string platform, string receiptData, System.Action<VerifyPurchaseResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("platform", platform);
		args.Add ("receipt_data", receiptData);
		return this.callAPI<VerifyPurchaseResponse>("verifyPurchase", args, callback);
	}

    public IEnumerator VerifyPurchase(string platform, string receiptData, string signature, System.Action<VerifyPurchaseResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("platform", platform);
		args.Add ("receipt_data", receiptData);
		args.Add ("signature", signature);
		return this.callAPI<VerifyPurchaseResponse>("verifyPurchase", args, callback);
	}

	public IEnumerator TestPromoPurchase(System.Action<VerifyPurchaseResponse> callback)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<VerifyPurchaseResponse>("testBuyPromoPack", args, callback);
	}
	
	public IEnumerator CompleteAchievement(int achievementId, System.Action<CompleteAchievementResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("achievement_id", achievementId);
		return this.callAPI<CompleteAchievementResponse> ("completeAchievement", args, callback);
	}

	public IEnumerator RefreshArenaOpponent(System.Action<RefreshArenaOpponentResponse> callback)
	{
		Hashtable args = new Hashtable();
		// The arena methods map to hunting endpoints: this one to refreshHuntingTargets, and
		// GetArenaOpponent and StartArenaBattle to the neighbouring names.
		return this.callAPI<RefreshArenaOpponentResponse>("refreshHuntingTargets", args, callback);
	}

	public IEnumerator GetArenaOpponent (System.Action<GetArenaOpponentResponse> callback)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<GetArenaOpponentResponse> ("getHuntingTargets", args, callback);
	}

	public IEnumerator StartArenaBattle (int targetUserID, System.Action<StartArenaBattleResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("target_user_id", targetUserID);
		return this.callAPI<StartArenaBattleResponse> ("startHuntingBattle", args, callback);
	}

	/// <summary>
	/// Sends the same target key as StartArenaBattle to startPracticeBattle, and the reply uses the
	/// same StartArenaBattleResponse type.
	/// </summary>
	public IEnumerator StartPracticeBattle (int targetUserID, System.Action<StartArenaBattleResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("target_user_id", targetUserID);
		return this.callAPI<StartArenaBattleResponse> ("startPracticeBattle", args, callback);
	}
	
	public IEnumerator GetArenaGlobalRankings(System.Action<GetRankingsResponse> callback)
	{
		Hashtable args = new Hashtable();
		// All ranking queries share the getRankings endpoint; ranking_id chooses the board, and
		// some callers also send a ranking_index, as the event methods below do with the event id.
		args.Add("ranking_id", "pvpGlobal");
		return this.callAPI<GetRankingsResponse> ("getRankings", args, callback);
	}
	
	public IEnumerator GetEventRankings(int EventID, System.Action<GetRankingsResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("ranking_id", "event");
		args.Add ("ranking_index", EventID);
		return this.callAPI<GetRankingsResponse> ("getRankings", args, callback);
	}
	
	public IEnumerator ClaimEventMilestoneRewards(int EventID, System.Action<ClaimEventRewardsResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("event_id", EventID);
		return this.callAPI<ClaimEventRewardsResponse> ("claimMilestoneRewards", args, callback);
	}
	
	/// <summary>
	/// Same endpoint as ClaimEventMilestoneRewards, with an extra cycle key;
	/// ClaimCyclingEventRewards below follows the same pattern.
	/// </summary>
	public IEnumerator ClaimCyclingEventMilestoneRewards(int EventID, int CycleID, System.Action<ClaimEventRewardsResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("event_id", EventID);
		args.Add ("cycle", CycleID);
		return this.callAPI<ClaimEventRewardsResponse> ("claimMilestoneRewards", args, callback);
	}
	
	public IEnumerator ClaimEventRewards(int EventID, System.Action<ClaimEventRewardsResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("event_id", EventID);
		return this.callAPI<ClaimEventRewardsResponse> ("claimEventRewards", args, callback);
	}

	public IEnumerator ClaimCyclingEventRewards(int EventID, int CycleID, System.Action<ClaimEventRewardsResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("event_id", EventID);
		args.Add ("cycle", CycleID);
		return this.callAPI<ClaimEventRewardsResponse> ("claimEventRewards", args, callback);
	}
	
	public IEnumerator UseItem(int ItemID, int Quantity, System.Action<UseItemResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("item_id", ItemID);
		// Quantity is sent under the key number, not quantity.
		args.Add("number", Quantity);
		return this.callAPI<UseItemResponse>("useItem", args, callback);
	}

	public IEnumerator UseAdLockedItem(int ItemID, System.Action<UseItemResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("item_id", ItemID);
		return this.callAPI<UseItemResponse>("useAdLockedItem", args, callback);
	}
	
	/// <summary>
	/// Parses the reply as the base GameServiceResponse, so that class itself must have the
	/// JSONObject constructor that callAPI&lt;T&gt; invokes by reflection.
	/// </summary>
	public IEnumerator UseResearchSpeedUpItem(int item_id, int slot_index, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("slot_index", slot_index);
		args.Add ("item_id", item_id);
		return this.callAPI<GameServiceResponse> ("useResearchSpeedUpItem", args, callback);
	}

	public IEnumerator CreateGuild(string Name, System.Action<CreateGuildResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("guild_name", Name);
		return this.callAPI<CreateGuildResponse>("createGuild", args, callback);
	}
	
	public IEnumerator UpdateGuild( System.Action<UpdateGuildResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<UpdateGuildResponse>("updateGuild", args, callback);
	}
	
	public IEnumerator JoinGuild (int GuildID, System.Action<JoinGuildResponse> callback)
	{
		Hashtable args = new Hashtable();
		// GuildID is sent as faction_id here and in the other calls that take a guild id.
		args.Add("faction_id", GuildID);
		return this.callAPI<JoinGuildResponse>("joinGuild", args, callback);
	}
	
	public IEnumerator LeaveGuild(System.Action<LeaveGuildResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<LeaveGuildResponse>("leaveGuild", args, callback);
	}
	
	/// <summary>
	/// Every setting is sent on each call, so callers must pass current values for the fields they
	/// are not changing.
	/// </summary>
	public IEnumerator SetGuildSettings(string Name, int RecruitmentStatus, int MinRating, string Message, int IconID, System.Action<SetGuildSettingsResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("name", Name);
		args.Add("recruitment_status", RecruitmentStatus);
		args.Add("min_rating", MinRating);
		args.Add("text", Message);
		args.Add("icon_id", IconID);
		return this.callAPI<SetGuildSettingsResponse>("setGuildSettings", args, callback);
	}
	
	public IEnumerator AssignGuildLeader(int UserID, System.Action<AssignGuildLeaderResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("target_user_id", UserID);
		return this.callAPI<AssignGuildLeaderResponse> ("assignGuildLeader", args, callback);
	}
	
	public IEnumerator PromoteGuildMember(int UserID, System.Action<PromoteGuildMemberResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("target_user_id", UserID);
		return this.callAPI<PromoteGuildMemberResponse>("promoteMember", args, callback);
	}
	
	public IEnumerator DemoteGuildMember(int UserID, System.Action<DemoteGuildMemberResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("target_user_id", UserID);
		return this.callAPI<DemoteGuildMemberResponse>("demoteMember", args, callback);
	}
	
	public IEnumerator KickGuildMember(int UserID, System.Action<KickGuildMemberResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("target_user_id", UserID);
		return this.callAPI<KickGuildMemberResponse>("kickGuildMember", args, callback);
	}
	
	public IEnumerator SendGuildInvite(int UserID, System.Action<SendGuildInviteResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("target_user_id", UserID);
		return this.callAPI<SendGuildInviteResponse>("sendGuildInvite", args, callback);
	}
	
	public IEnumerator RevokeGuildInvite(int UserID, System.Action<RevokeGuildInviteResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("target_user_id", UserID);
		return this.callAPI<RevokeGuildInviteResponse>("revokeGuildInvite", args, callback);
	}
	
	public IEnumerator RevokeAllGuildInvites(System.Action<RevokeAllGuildInvitesResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<RevokeAllGuildInvitesResponse>("revokeAllGuildInvites", args, callback);
	}
	
	public IEnumerator AcceptGuildInvite(int GuildID, System.Action<AcceptGuildInviteResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("faction_id", GuildID);
		return this.callAPI<AcceptGuildInviteResponse>("acceptGuildInvite", args, callback);
	}
	
	public IEnumerator RejectGuildInvite(int GuildID, System.Action<RejectGuildInviteResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("faction_id", GuildID);
		return this.callAPI<RejectGuildInviteResponse>("rejectGuildInvite", args, callback);
	}
	
	public IEnumerator GetGuildFeed(System.Action<GetGuildFeedResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GetGuildFeedResponse>("getGuildFeed", args, callback);
	}
	
	public IEnumerator GetRecruitingGuilds(System.Action<GetGuildsResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GetGuildsResponse>("getRecruitingGuilds", args, callback);
	}
	
	public IEnumerator SearchGuilds(string search, System.Action<GetGuildsResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("name", search);
		return this.callAPI<GetGuildsResponse>("searchGuildName", args, callback);
	}
	
	public IEnumerator GetTopGuilds(System.Action<GetGuildsResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GetGuildsResponse>("getTopGuilds", args, callback);
	}
	
	public IEnumerator GetNewCharacterToken(System.Action<GetNewCharacterTokenResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GetNewCharacterTokenResponse>("getNewCharacterToken", args, callback);
	}
	
	public IEnumerator GetGuildInfo(int GuildID, System.Action<GetGuildInfoResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("faction_id", GuildID);
		return this.callAPI<GetGuildInfoResponse>("getGuildInfo", args, callback);
	}
	
	public IEnumerator StartChallenge(int challengeID, System.Action<StartChallengeResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("challenge_id", challengeID);
		return this.callAPI<StartChallengeResponse>("startChallenge", args, callback);
	}
	
	public IEnumerator RefillChallengeEnergy(int ChallengeID, System.Action<BuyStoreItemResponse> callback = null)
	{
		Hashtable args = new Hashtable();
		args.Add("challenge_id", ChallengeID);
		return this.callAPI<BuyStoreItemResponse>("refillChallengeEnergy", args, callback);
	}
	
	public IEnumerator BuyChallengeReward(int itemId, System.Action<BuyStoreItemResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("challenge_reward_id", itemId);
		return this.callAPI<BuyStoreItemResponse>("buyChallengeReward", args, callback);
	}
	
	public IEnumerator GetGuildWarStatus(System.Action<GetGuildWarStatusResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GetGuildWarStatusResponse>("getGuildWarStatus", args, callback);
	}
	
	public IEnumerator FightGuildWar(System.Action<FightGuildWarResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<FightGuildWarResponse>("fightGuildWar", args, callback);
	}
	
	public IEnumerator GetGuildWarRankingsForCurrentMatch(bool forOpponent, System.Action<GetRankingsResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("ranking_id", "event_guild_war");
		// forOpponent picks ranking_index 1, otherwise 0, on the event_guild_war board.
		args.Add("ranking_index", forOpponent ? 1 : 0);
		return this.callAPI<GetRankingsResponse>("getRankings", args, callback);
	}
	
	public IEnumerator GetGuildWarHistory(System.Action<GetRankingsResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("ranking_id", "event_guild_war");
		// Uses the same board as the current-match query with ranking_index fixed at 2.
		args.Add("ranking_index", 2);
		return this.callAPI<GetRankingsResponse>("getRankings", args, callback);
	}
	
	public IEnumerator GetGuildEventRankings(int EventID, System.Action<GetRankingsResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("ranking_id", "event_guild");
		args.Add ("ranking_index", EventID);
		return this.callAPI<GetRankingsResponse>("getRankings", args, callback);
	}

	public IEnumerator GetMailMessages (System.Action<MailboxResponse> callback)
	{
		Hashtable args = new Hashtable ();
		return this.callAPI<MailboxResponse> ("getMailMessages", args, callback);
	}

	/// <summary>
	/// The mail calls identify a message by both mail_id and mail_type, so the type must match the
	/// id.
	/// </summary>
	public IEnumerator MarkMessageRead (int mailID, int mailType, System.Action<MailboxResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("mail_id", mailID);
		args.Add ("mail_type", mailType);
		return this.callAPI<MailboxResponse> ("markMessageAsRead", args, callback);
	}

	public IEnumerator ClaimMessageRewards (int mailID, int mailType, System.Action<MailboxRewardsResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("mail_id", mailID);
		args.Add ("mail_type", mailType);
		return this.callAPI<MailboxRewardsResponse> ("claimMessageRewards", args, callback);
	}

	public IEnumerator DeleteMessage (int mailID, int mailType, System.Action<MailboxResponse> callback)
	{
		Hashtable args = new Hashtable ();
		args.Add ("mail_id", mailID);
		args.Add ("mail_type", mailType);
		return this.callAPI<MailboxResponse> ("deleteMessage", args, callback);
	}
	
	public IEnumerator JoinGuildSiege (System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GameServiceResponse>("joinGuildSiege", args, callback);
	}
	
	public IEnumerator GetGuildSiegeStatus (System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GameServiceResponse>("getGuildSiegeStatus", args, callback);
	}
	
	public IEnumerator SelectUserGuildSiegeLocation (int slotID, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("slot_id", slotID);
		return this.callAPI<GameServiceResponse>("selectUserGuildSiegeLocation", args, callback);
	}
	
	/// <summary>
	/// Each list is serialised on its own into the same bracketed format. Example: slots {1, 2} and
	/// locations {7, 9} send "[1,2]" and "[7,9]". Nothing here checks that the two lists have the
	/// same length.
	/// </summary>
	public IEnumerator SelectGuildSiegeLocation (System.Collections.Generic.List<int> slotIDs, System.Collections.Generic.List<int> locationIDs, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		
		string idStr = string.Empty;
		foreach (int id in slotIDs)
		{
			idStr += (idStr == string.Empty) ? string.Empty : ",";
			idStr += id;
		}
		idStr = "[" + idStr + "]";
		args.Add("slot_id", idStr);
		
		idStr = string.Empty;
		foreach (int id in locationIDs)
		{
			idStr += (idStr == string.Empty) ? string.Empty : ",";
			idStr += id;
		}
		idStr = "[" + idStr + "]";
		args.Add("location_id", idStr);
		
		return this.callAPI<GameServiceResponse>("selectGuildSiegeLocation", args, callback);
	}
	
	public IEnumerator SetGuildSiegeDefenseDeck (int deckID, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("deck_id", deckID);
		return this.callAPI<GameServiceResponse>("setGuildSiegeDefenseDeck", args, callback);
	}
	
	public IEnumerator FightGuildSiege (int slotID, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add ("slot_id", slotID);
		return this.callAPI<GameServiceResponse>("fightGuildSiege", args, callback);
	}
	
	public IEnumerator GetGuildSiegeHistory (System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GameServiceResponse>("getGuildSiegeHistory", args, callback);
	}
	
	public IEnumerator GetGuildSiegeRankingsForCurrentMatch(bool forOpponent, System.Action<GetRankingsResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("ranking_id", "event_guild_siege");
		args.Add("ranking_index", forOpponent ? 1 : 0);
		// Follows the guild-war scheme on the event_guild_siege board: 1 for the opponent, 0
		// otherwise, and GetGuildSiegeRankings below sends 2.
		return this.callAPI<GetRankingsResponse>("getRankings", args, callback);
	}
	
	public IEnumerator GetGuildSiegeRankings(System.Action<GetRankingsResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("ranking_id", "event_guild_siege");
		args.Add("ranking_index", 2);
		return this.callAPI<GetRankingsResponse>("getRankings", args, callback);
	}
	
	public IEnumerator StartHeroTraining(int heroId, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("hero_id", heroId);
		return this.callAPI<GameServiceResponse>("startHeroTraining", args, callback);
	}
	
	/// <summary>
	/// The taskId argument is sent as task_index, the same key the research rush calls use.
	/// </summary>
	public IEnumerator RushHeroTraining(int taskId, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("task_index", taskId);
		return this.callAPI<GameServiceResponse>("rushHeroTraining", args, callback);
	}
	
	public IEnumerator CompleteHeroTraining(int taskId, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("task_index", taskId);
		return this.callAPI<GameServiceResponse>("completeHeroTraining", args, callback);
	}
	
	public IEnumerator UpdateHeroTraining(System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		return this.callAPI<GameServiceResponse>("updateHeroTraining", args, callback);
	}

	public IEnumerator GetHeroSquad (int userId, System.Action<HeroSquadResponse> callback)
	{
		Hashtable args = new Hashtable();
		args.Add("target_user_id", userId);
		return this.callAPI<HeroSquadResponse>("getHeroSquad", args, callback);
	}

	/// <summary>
	/// Hero ids are sent in the same bracketed list format as the deck units. Example: {4, 8}
	/// becomes "[4,8]", and an empty list sends "[]".
	/// </summary>
	public IEnumerator SetHeroSquad(System.Collections.Generic.List<int> heroIds, System.Action<GameServiceResponse> callback)
	{
		Hashtable args = new Hashtable();
		string idStr = string.Empty;
		foreach (int unitID in heroIds)
		{
			idStr += (idStr == string.Empty) ? string.Empty : ",";
			idStr += unitID;
		}
		idStr = "[" + idStr + "]";
		args.Add("heroes", idStr);
		return this.callAPI<GameServiceResponse>("setHeroSquad", args, callback);
	}
}
