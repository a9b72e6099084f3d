/*
 * Caches server-supplied common fields in PlayerPrefs and forwards analytics events. Cortex events
 * go through GameManager.Service coroutines, while sales, generic events and stats go to the
 * analytics and stats objects of the API from KongregateAPI.GetAPI(). CommonFields loads lazily
 * from the stored JSON string and its setter writes it back. OnAPIResponse either stores a first
 * set or merges keys into the existing one. Each sender checks availability first and logs a
 * warning or does nothing when the API or user is missing.
 */
using System.Collections;
using System.Collections.Generic;
using DorvaDex.Data;
using UnityEngine;

[AddComponentMenu("Tyrant/Managers/Analytics Manager")]
public class AnalyticsManager : GameManager
{
    /// <summary>
    /// Null until it is loaded from PlayerPrefs or assigned.
    /// </summary>
    private JSONObject _commonFields;
    /// <summary>
    /// The getter reads PlayerPrefs only while the cache is null. Assigning null clears the cache
    /// but leaves the stored string, so the next get reloads it.
    /// </summary>
    public JSONObject CommonFields
    {
        get
        {
            if (_commonFields == null && PlayerPrefs.HasKey("common_fields"))
            {
                _commonFields = new JSONObject(PlayerPrefs.GetString("common_fields"));
            }
            return _commonFields;
        }
        set
        {
            _commonFields = value;
            if (_commonFields != null)
            {
                PlayerPrefs.SetString("common_fields", _commonFields.ToString());
            }
        }
    }

    public int PlayerAge
    {
        get
        {
            // This returns 0 when there are no common fields yet, because CommonFields is null then.
            if (CommonFields != null && CommonFields.HasField("player_age"))
            {
                return CommonFields.ToJSONInt("player_age", 0);
            }
            return 0;
        }
    }

    public override void Startup()
    {
        _status = TManagerStatus.Started;
        if (CommonFields == null)
        {
        }
    }

    public override void Shutdown()
    {
        _status = TManagerStatus.Shutdown;
    }

    public override void OnAPIResponse(JSONObject json)
    {
        // The first response stores the whole object through the setter, which also persists it.
        if (json.HasField("common_fields"))
        {
            if (CommonFields == null)
            {
                CommonFields = json.GetField("common_fields");
                return;
            }
            // Later responses overwrite or add keys one by one. SetField changes the cached object
            // in place, so PlayerPrefs keeps the older string until the setter is assigned again.
            foreach (string key in json.GetField("common_fields").keys)
            {
                JSONObject value = json.GetField("common_fields").GetField(key);
                CommonFields.SetField(key, value);
            }
        }
    }

    public void OnEndSession()
    {
    }

    private void getAPIFields(WWWForm form)
    {
        KongregateAPI api = KongregateAPI.GetAPI();
        // Identity fields are added only for a ready, non-guest user; kong_vars is added for any
        // ready API, guests included.
        if (api != null && api.IsReady() && !api.Services.IsGuest())
        {
            form.AddField("kong_id", string.Empty + api.Services.GetUserId());
            form.AddField("kong_token", api.Services.GetGameAuthToken());
            form.AddField("kong_name", api.Services.GetUsername());
        }
        if (api != null && api.IsReady())
        {
            form.AddField("kong_vars", api.Analytics.GetAutoPropertiesJSON());
        }
    }

    //CORTEX ANALYTICS
    public void logCortexEvent(string eventName, string subCategory, string item_id)
    {
        // The event is dropped when there is no service or no signed-in UserID.
        if (GameManager.Service != null
            && !string.IsNullOrEmpty(Managers.Authentication.UserID))
        {
            base.StartCoroutine(GameManager.Service.LogEvent(eventName, subCategory, item_id));
        }
    }

    public void logCortexEvent(string eventName, Hashtable args)
    {
        if (GameManager.Service != null
            && !string.IsNullOrEmpty(Managers.Authentication.UserID))
        {
            base.StartCoroutine(GameManager.Service.LogEvent(eventName, args));
        }
    }

    
    //SALE EVENTS
    public void StartSale(string productID, int quantity)
    {
        if (KongregateAPI.GetAPI() != null)
        {
            // The real quantity goes in the data dictionary, while StartPurchase gets a fixed
            // count of 1.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("quantity", quantity);
            Debug.LogWarning("Start sale: " + quantity + " of " + productID);
            KongregateAPI.GetAPI().Analytics.StartPurchase(productID, 1, data);
        }
        else
        {
            Debug.LogWarning("Kongregate API is not initialized. Could not start sale.");
        }
    }

    //SALE EVENTS
    public void FinishSaleSuccess(string transactionID, string type, int hc, int sc, int sc2)
    {
        if (KongregateAPI.GetAPI() != null)
        {
            // The currency changes from the purchase are attached under fixed keys for the finish
            // event.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("type", type);
            data.Add("hard_currency_change", hc);
            data.Add("soft_currency_change", sc);
            data.Add("soft_currency_2_change", sc2);
            Debug.LogWarning("Finish sale: " + transactionID);
            KongregateAPI.GetAPI().Analytics.FinishPurchase("SUCCESS", transactionID, data);
        }
        else
        {
            Debug.LogWarning("Kongregate API is not initialized. Could not finish sale.");
        }
    }

    //SALE EVENTS
    public void FinishSaleFailed(string transactionID)
    {
        if (KongregateAPI.GetAPI() != null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            Debug.LogWarning("Finish sale: " + transactionID);
            // FAIL is sent with an empty data dictionary.
            KongregateAPI.GetAPI().Analytics.FinishPurchase("FAIL", transactionID, data);
        }
        else
        {
            Debug.LogWarning("Kongregate API is not initialized. Could not finish sale.");
        }
    }

    //SALE EVENTS
    public void FinishSaleWithResponse(bool success, VerifyPurchaseResponse response)
    {
        if (KongregateAPI.GetAPI() != null)
        {
            // A failed verification sends no finish event from this method.
            if (success)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("type", response.purchase_type);
                data.Add("hard_currency_change", response.hc);
                data.Add("soft_currency_change", response.sc);
                data.Add("soft_currency_2_change", response.sc2);             
                Debug.LogWarning("Finish sale: success=" + success + " product=" + response.product_id);
                string result = success ? "SUCCESS" : "FAIL";
                KongregateAPI.GetAPI().Analytics.FinishPurchaseWithProductId(result, response.product_id, null, data);
            }
        }
        else
        {
            Debug.LogWarning("Kongregate API is not initialized. Could not finish sale.");
        }
    }

    //KONGREGATE ANALYTICS
    protected void KAPI_SendEvent(string event_name, string key = "", string val = "")
    {
        // Wraps a single key/value pair into the dictionary overload.
        KAPI_SendEvent(event_name, new Dictionary<string, object>()
		{
			{
				key,
				val
			}
		});
    }

    protected void KAPI_SendEvent(string event_name, Dictionary<string, object> event_params)
    {
        if (KongregateAPI.GetAPI() != null)
        {
            KongregateAPI.GetAPI().Analytics.AddEvent(event_name, event_params);
            Debug.Log("Sent event " + event_name + " with " + event_params.Count + " params");
        }
        else
        {
            Debug.LogWarning("Kongregate API is not initialized. Could not send event \"" + event_name + "\"");
        }
    }

    public void SendSimpleAdXEvent(string event_name, string numerical_value = "", string currency_code = "")
    {
    }

    public void SendFilteredAdXEvent(string event_name)
    {
    }

    public void SendPaymentEvent(string purchase_amount, string currency_code = "USD")
    {
        // The amount becomes the key and the currency the value: "4.99" gives {"4.99": "USD"}
        // under the Sale event.
        KAPI_SendEvent("Sale", purchase_amount, currency_code);
    }

    public void SendBasicEvent(string event_name, Dictionary<string, object> args)
    {
        KAPI_SendEvent(event_name, args);
    }
    
    public void SendKongAPIStat(string statName, int statValue)
    {
        KongregateAPI api = KongregateAPI.GetAPI();
        // The int is widened to long for Submit; nothing is sent when the API is missing or not
        // ready.
        if (api != null && api.IsReady())
        {
            api.Stats.Submit(statName, (long)statValue);
        }
    }

    public void SendKongAPIStats(List<KeyValuePair<string, int>> stats)
    {
        KongregateAPI api = KongregateAPI.GetAPI();
        // Readiness is checked once, so either every pair is submitted or none is.
        if (api != null && api.IsReady())
        {
            foreach (KeyValuePair<string, int> pair in stats)
            {
                api.Stats.Submit(pair.Key, (long)pair.Value);
            }
        }
    }
}
