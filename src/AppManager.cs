/*
 * Applies app-wide runtime settings at startup and supplies the fields sent with server requests.
 * It registers APIFields as the common-field callback, caps frame rate and screen height, and logs
 * an app_event with the load time once all managers are ready.
 */
using DorvaDex;
using System.Collections;
using DorvaDex.Data;
using UnityEngine;

[AddComponentMenu("Tyrant/Managers/App Manager")]
public class AppManager : GameManager
{
	public bool ResetButtonActive;
	[SerializeField]
	public int NAME_TEST;
	[SerializeField]
	public bool FORCE_TRANSITION;
	public const string PREMIUM_CURRENCY_ICON = "icon_currency_hard";
	public const string SOFT_CURRENCY_ICON = "icon_currency_soft";
	public string ANDROID_BUNDLE = "com.example.android_bundle_id";
	
	private string android_id;

	public string AndroidID
	{
		get
		{
			android_id = string.Empty;
			return android_id;
		}
	}

	public string ImageUrl
	{
		get
		{
			return "https://cdn.example/havoc/images/";
		}
	}

	public override void Startup()
	{
		Messenger.AddListener("MANAGERS_BECAME_READY", new Callback(OnManagersBecameReady));
		SynapseServer.RegisterCommonAPIFields(APIFields);
		_status = TManagerStatus.Started;
		int maxHeight = 1920;
		// vSyncCount 0 lets targetFrameRate take effect.
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 45;
		// Keeps the aspect ratio at 1920 rows, multiplying first to keep integer precision:
		// 3840×2160 gives 1920×3840/2160 = 3413. Screens 1920 tall or less are left alone.
		int width = maxHeight * Screen.currentResolution.width / Screen.currentResolution.height;
		if (Screen.currentResolution.height > maxHeight)
		{
			Screen.SetResolution(width, maxHeight, true);
		}
	}

	public override void Shutdown()
	{
		Messenger.RemoveListener("MANAGERS_BECAME_READY", new Callback(OnManagersBecameReady));
		_status = TManagerStatus.Shutdown;
	}

	private void APIFields(WWWForm form)
	{
		form.AddField("client_version", AppInfo.CLIENT_VERSION);
		form.AddField("platform", getPlatformKey());
		form.AddField("name_test", NAME_TEST);
		KongregateAPI api = KongregateAPI.GetAPI();
		if (api != null && api.IsReady() && !api.Services.IsGuest())
		{
			// Prefixing string.Empty turns a null return into an empty string before AddField.
			form.AddField("kong_id", string.Empty + api.Services.GetUserId());
			form.AddField("kong_token", string.Empty + api.Services.GetGameAuthToken());
			form.AddField("kong_name", string.Empty + api.Services.GetUsername());
		}
		if (api != null && api.IsReady())
		{
			form.AddField("kong_vars", string.Empty + api.Analytics.GetAutoPropertiesJSON());
		}
	}

	protected void OnManagersBecameReady()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add("init", "1");
		// Milliseconds since initialization started: Time.time 3.2 and StartTime 0.5 give 2700.
		hashtable.Add("time_to_load", (int)(1000f * (Time.time - Managers.Initialization.StartTime)));
		hashtable.Add("startup", "1");
		Managers.Analytics.logCortexEvent("app_event", hashtable);
	}

	public static string getPlatformKey()
	{
		// Any build without IsAmazonBuild reports Droid.
		if (AppInfo.IsAmazonBuild)
		{
			return "Amazon";
		}
		return "Droid";
	}
}
