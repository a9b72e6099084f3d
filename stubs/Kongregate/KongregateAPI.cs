// Stand-in for the Kongregate SDK's KongregateAPI: a guest player, ready once initialised; its events reach the listener object through SendMessage on the frame loop.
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
        public void SetCommonPropsCallback(Func<Dictionary<string, object>> callback) { }
        public void Start() { }
        public string GetInstallReferrer() { return string.Empty; }
        public string GetAutoPropertiesJSON() { return "{}"; }
        public void AddEvent(string name, object properties = null) { }
        public void StartPurchase(string productId, int quantity, Dictionary<string, object> properties) { }
        public void FinishPurchase(string result, string transactionId, Dictionary<string, object> properties) { }
        public void FinishPurchaseWithProductId(string result, string productId, string receipt, Dictionary<string, object> properties) { }
        public string GetResourceAsString(string resource, string attribute, string defaultValue) { return defaultValue; }
        public int GetResourceAsInt(string resource, string attribute, int defaultValue) { return defaultValue; }
        public float GetResourceAsFloat(string resource, string attribute, float defaultValue) { return defaultValue; }
        public bool GetResourceAsBool(string resource, string attribute, bool defaultValue) { return defaultValue; }
    }

    public class KongMtx
    {
        public string ReceiptVerificationStatus(string transactionId) { return "INVALID"; }
    }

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
