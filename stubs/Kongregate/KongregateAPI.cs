// Stand-in for the Kongregate SDK's KongregateAPI: a guest player, ready once initialised; its events reach the listener object through SendMessage on the frame loop; analytics events are kept with the common properties.
using System;
using System.Collections.Generic;
using UnityEngine;

public class KongregateAPI
{
    public static class Settings
    {
        public static bool WebEnabled, GuildChat, Debug, ButtonCalcScreenCoordinates, AdXEnabledAndroid;
        public static string DefaultPanelTransition, ApiDomain, KeenProjectId, KeenWriteKey, AppleId, AdxId, SwrveApiKey, AdjustAppToken, AdjustEnvironment;
        public static int SwrveAppId;
        public static Dictionary<string, object> SwrveConfig, AdjustEventTokenMap;
    }

    /// <summary>
    /// Each query answers as a guest with no account (user id 0, name "Guest", no game auth token,
    /// no Kong Plus), and SetCharacterToken keeps nothing, unlike the SDK, which reports the
    /// signed-in player.
    /// </summary>
    public class KongServices
    {
        public bool IsGuest() { return true; }
        public long GetUserId() { return 0; }
        public string GetUsername() { return "Guest"; }
        public string GetGameAuthToken() { return null; }
        public bool HasKongPlus() { return false; }
        public void SetCharacterToken(string token) { }
    }

    public class KongAnalytics
    {
        Func<Dictionary<string, object>> commonProps;

        /// <summary>The events sent (purchases as "start_purchase" and "finish_purchase"), each with the common properties under its own.</summary>
        public List<KeyValuePair<string, Dictionary<string, object>>> Events { get; } = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public void SetCommonPropsCallback(Func<Dictionary<string, object>> callback) { commonProps = callback; }
        public void Start() { }
        public string GetInstallReferrer() { return string.Empty; }
        public string GetAutoPropertiesJSON() { return "{}"; }
        public void AddEvent(string name, object properties = null) { Record(name, properties); }
        public void StartPurchase(string productId, int quantity, Dictionary<string, object> properties) { Record("start_purchase", properties, ("product_id", productId), ("quantity", quantity)); }
        public void FinishPurchase(string result, string transactionId, Dictionary<string, object> properties) { Record("finish_purchase", properties, ("result", result), ("transaction_id", transactionId)); }
        public void FinishPurchaseWithProductId(string result, string productId, string receipt, Dictionary<string, object> properties) { Record("finish_purchase", properties, ("result", result), ("product_id", productId)); }

        void Record(string name, object properties, params (string key, object value)[] fields)
        {
            Dictionary<string, object> all = new Dictionary<string, object>(commonProps?.Invoke() ?? new Dictionary<string, object>());
            if (properties is Dictionary<string, object> own)
                foreach (var p in own) all[p.Key] = p.Value;
            foreach (var f in fields) all[f.key] = f.value;
            Events.Add(new KeyValuePair<string, Dictionary<string, object>>(name, all));
        }
        /// <summary>
        /// Each resource getter returns the default it is given, unlike the SDK, which returns
        /// values configured for the game when it has them.
        /// </summary>
        public string GetResourceAsString(string resource, string attribute, string defaultValue) { return defaultValue; }
        public int GetResourceAsInt(string resource, string attribute, int defaultValue) { return defaultValue; }
        public float GetResourceAsFloat(string resource, string attribute, float defaultValue) { return defaultValue; }
        public bool GetResourceAsBool(string resource, string attribute, bool defaultValue) { return defaultValue; }
    }

    public class KongMtx
    {
        /// <summary>
        /// Every transaction id is reported as "INVALID" here, unlike the SDK, which returns the
        /// result of verifying the receipt.
        /// </summary>
        public string ReceiptVerificationStatus(string transactionId) { return "INVALID"; }
    }

    /// <summary>
    /// The Kongregate button and window are never shown in this stub; these calls do nothing.
    /// </summary>
    public class KongMobile
    {
        public void ButtonSetNativeRendering(bool native) { }
        public void ButtonHide() { }
        public void OpenKongregateWindow(string target = null) { }
    }

    public class KongStats
    {
        public void Submit(string statName, long value) { }
    }

    static KongregateAPI api;
    string listenerObject, listenerMethod;

    public KongServices Services { get; } = new KongServices();
    public KongAnalytics Analytics { get; } = new KongAnalytics();
    public KongMtx Mtx { get; } = new KongMtx();
    public KongMobile Mobile { get; } = new KongMobile();
    public KongStats Stats { get; } = new KongStats();

    public static KongregateAPI Initialize(long gameId, string apiKey)
    {
        KongregateAPI created = api = new KongregateAPI();
        NativeCallbacks.Post(() => created.Send("KONG_API_EVENT_READY"));
        return created;
    }

    public static KongregateAPI GetAPI() { return api; }

    public bool IsReady() { return true; }

    public void SetEventListener(string objectName, string methodName)
    {
        listenerObject = objectName;
        listenerMethod = methodName;
    }

    public void OnPause() { }
    public void OnResume() { }
    public void MessageReceived(string eventName) { }

    void Send(string eventName)
    {
        GameObject listener = listenerObject == null ? null : GameObject.Find(listenerObject);
        if (listener != null) listener.SendMessage(listenerMethod, eventName);
    }
}
