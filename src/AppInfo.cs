/*
 * Holds build and service configuration as a ScriptableObject whose serialized fields are read
 * through static properties on the last enabled instance. OnEnable stores that instance, so the
 * asset must be loaded and enabled before any property that dereferences it is read. Only
 * CLIENT_VERSION falls back, to 0, when no instance exists. Most service properties choose between
 * a dev field and a live field by DevMode, which returns false, so they resolve to the live field.
 * Build metadata comes from a cloud build manifest that is parsed from Resources and cached in a
 * static table.
 */
using UnityEngine;
using System.Collections;
using Synodex;
using DorvaDex;

public class AppInfo : ScriptableObject
{
	
	#region Private Vars

	
	/// <summary>
	/// Not marked for serialization, so it is not saved with the asset. It changes only through
	/// EnableStagingMode, and SynapseServerUrl gives it precedence over the dev and live URLs.
	/// </summary>
	private bool stagingMode;
	
	#endregion
	
	[SerializeField]
	private LocalPref_bool debug_DevMode = new LocalPref_bool("debug_DevMode", true);
	
	[SerializeField]
	private int client_version = 0;

	[SerializeField]
	private string assetUrl, devUrl, liveUrl, stagingUrl;

	[SerializeField]
	private string iapAndroidPublicKeyDev, iapAndroidPublicKey, appleIdKeyDev, appleIdKeyLive, _clientID;

	[SerializeField]
	private string keenWriteKeyDev, keenWriteKeyLive, keenProductIdDev, keenProductIdLive;
	
	[SerializeField]
	private int swrveIdAndroidDev, swrveIdAndroidLive, swrveIdIosDev, swrveIdIosLive;
	[SerializeField]
	private string swrveKeyAndroidDev, swrveKeyAndroidLive, swrveKeyIosDev, swrveKeyIosLive, swrveSenderID;
	
	[SerializeField]
	private int kongAppIdDev, kongAppIdLive, kongAppIdWebDev, kongAppIdWebLive;
	[SerializeField]
	private string kongApiKeyDev, kongApiKeyLive, kongApiKeyWebDev, kongApiKeyWebLive;
	
	[SerializeField]
	private string hockeyAppAndroidDev, hockeyAppAndroidLive, hockeyAppIosDev, hockeyAppIosLive;
	
	[SerializeField]
	private string adjustGoogleAppToken, adjustGoogleSaleToken, adjustGoogleSession, adjustGoogleInstall;
	[SerializeField]
	private string adjustIosAppToken, adjustIosSaleToken, adjustIosSession, adjustIosInstall;
	
	[SerializeField]
	public string iosDevBundle, iosLiveBundle, kongBundle, googleDevBundle, googleBundle, amazonBundle, webBundle;

	[SerializeField]
	private string adxDev, adxLive;

	[SerializeField]
	public string appName;

	[SerializeField]
	private string keyName;
	
	[SerializeField]
	public string packetZoomAppID, packetZoomApiKey;

    
	private static Hashtable _UCBmanifest;

	private static AppInfo _instance = null;
	private static AppInfo instance { get { return _instance; } }
	private void OnEnable()
	{
		// Each enable overwrites the static reference, so if several AppInfo assets are enabled,
		// the last one enabled answers every static property.
		_instance = this;
	}
	
	public static bool IsAmazonBuild { get { return false; } }
	
	/// <summary>
	/// Fixed at false, so every DevMode ternary below takes its live or non-dev branch,
	/// AdjustLogLevel gives "info" and AdjustEnvironment gives "production".
	/// </summary>
	public static bool DevMode { get { return false; } }
	public static bool StagingMode { get { return instance.stagingMode; } }

	public static void EnableStagingMode (bool enable) { 
		instance.stagingMode = enable; 
	}

	/// <summary>
	/// This is the only accessor that checks for a missing instance; it yields 0 instead of
	/// dereferencing null when no AppInfo has been enabled.
	/// </summary>
	public static int CLIENT_VERSION { get { return instance == null ? 0 : instance.client_version; } }

	public static string AssetUrl { get { return instance.assetUrl; } }
	public static string ImageUrl { get { return "https://assets.example/images/"; } }
	private static string DevUrl { get { return instance.devUrl; } }
	private string LiveUrl { get { return liveUrl; } }
	private static string StagingUrl { get { return instance.stagingUrl; } }

	public static string IAPAndroidPublicKey { get { return DevMode ? instance.iapAndroidPublicKeyDev : instance.iapAndroidPublicKey; } }
	
	public static string AppleIDKey { get { return DevMode ? _instance.appleIdKeyDev : _instance.appleIdKeyLive; } }
	
	public static string ClientID { get { return instance._clientID; } }
	
	public static string KeenKey { get { return DevMode ? instance.keenWriteKeyDev : instance.keenWriteKeyLive; } }
	public static string KeenId { get { return DevMode ? instance.keenProductIdDev : instance.keenProductIdLive; } }

	public static int SwrveId { get { return DevMode ? instance.swrveIdAndroidDev : instance.swrveIdAndroidLive; } }
	public static string SwrveKey { get { return DevMode ? instance.swrveKeyAndroidDev : instance.swrveKeyAndroidLive; } }
	public static System.Object SwrveSenderID { get { return instance.swrveSenderID; } }

	public static int KongAppID { get { return DevMode ? instance.kongAppIdDev : instance.kongAppIdLive; } }
	public static string KongApiKey { get { return DevMode ? instance.kongApiKeyDev : instance.kongApiKeyLive; } }
	
	public static string HockeyAppKeyLive { get { return instance.hockeyAppAndroidLive; } }
	public static string HockeyAppKeyDev { get { return instance.hockeyAppAndroidDev; } }
	
	public static string AdjustAppToken { get { return instance.adjustGoogleAppToken; } }
	public static string AdjustSession { get { return instance.adjustGoogleSession; } }
	public static string AdjustInstall { get { return instance.adjustGoogleInstall; } }
	public static string AdjustSaleToken { get { return instance.adjustGoogleSaleToken; } }
	public static string AdjustLogLevel { get { return DevMode ? "verbose" : "info"; } }
	public static string AdjustEnvironment { get { return DevMode ? "sandbox" : "production"; } }

	/// <summary>
	/// Amazon is checked first, then dev, so with IsAmazonBuild and DevMode both false this returns
	/// googleBundle.
	/// </summary>
	public static string AppBundle { get { return IsAmazonBuild ? instance.amazonBundle : (DevMode ? instance.googleDevBundle : instance.googleBundle); } }
	/// <summary>
	/// Makes the same choice with explicit flags: (true, true) gives amazonBundle because isamazon
	/// wins, and (true, false) gives googleDevBundle.
	/// </summary>
	public static string GetAppBundle (bool isdev, bool isamazon) { return isamazon ? instance.amazonBundle : (isdev ? instance.googleDevBundle : instance.googleBundle); }

	public static string AdxBundle { get { return DevMode ? instance.iosDevBundle : instance.kongBundle; } }
	public static string GetAdxBundle (bool isdev) { return isdev ? instance.iosDevBundle : instance.kongBundle; }

	public static string AdxID { get { return DevMode ? instance.adxDev : instance.adxLive; } }
	public static string GetAdxID (bool isdev) { return isdev ? instance.adxDev : instance.adxLive; }
	
	public static string ProductName { get { return instance.appName; } }
	/// <summary>
	/// Dev names get a suffix: an appName of "Foo" gives "FooDev" when isdev is true and "Foo"
	/// otherwise.
	/// </summary>
	public static string GetProductName (bool isdev) { return isdev ? instance.appName + "Dev" : instance.appName; }

	public static string KeyName { get { return instance.keyName; } }
	
	public static string PacketZoomAppID { get { return instance.packetZoomAppID; } }
	public static string PacketZoomApiKey { get { return instance.packetZoomApiKey; } }
	
    /// <summary>
    /// Checked in the order staging, dev, live. With staging enabled the staging URL is returned
    /// even if DevMode were true, and with both off the live URL is used.
    /// </summary>
    public static string SynapseServerUrl
    {
        get
        {
			if (StagingMode)
            	return StagingUrl;
			if (DevMode)
            	return DevUrl;
			
			return instance.LiveUrl;
        }
    }
	
	private static Hashtable UCBmanifest 
	{
		get {
			// Loaded on first access and cached in the static field. A decode that does not yield
			// a Hashtable leaves the field null, so the load is attempted again on the next read.
			if (_UCBmanifest == null)
			{
				TextAsset blah = (TextAsset)Resources.Load("UnityCloudBuildManifest.json");
				
				
				if (blah != null)
				{
					_UCBmanifest = MiniJSON.jsonDecode( blah.text ) as Hashtable;
				}
				else
				{
					// When the manifest asset is absent, each key read below is filled with "???",
					// so the build info properties return that placeholder rather than null.
					_UCBmanifest = new Hashtable();
					_UCBmanifest.Add( "scmCommitId", "???" );
					_UCBmanifest.Add( "scmBranch", "???" );
					_UCBmanifest.Add( "buildNumber", "???" );
					_UCBmanifest.Add( "buildStartTime", "???" );
					_UCBmanifest.Add( "projectId", "???" );
					_UCBmanifest.Add( "bundleId", "???" );
					_UCBmanifest.Add( "unityVersion", "???" );
					_UCBmanifest.Add( "xcodeVersion", "???" );
					_UCBmanifest.Add( "cloudBuildTargetName", "???" );
				}
			}
			
			return _UCBmanifest;
		} 
	}
	
	/// <summary>
	/// A Hashtable returns null for a missing key, so a decoded manifest lacking a field gives null
	/// here, while a non-string value makes the cast throw.
	/// </summary>
	public static string Revision {  get { return (string)UCBmanifest["scmCommitId"]; } }  	
	public static string Branch { get { return (string)UCBmanifest["scmBranch"]; } }  	
	public static string BuildNumber { get { return (string)UCBmanifest["buildNumber"]; } } 	 
	public static string BuildDate { get { return (string)UCBmanifest["buildStartTime"]; } }  
	public static string ProjectID { get { return (string)UCBmanifest["projectId"]; } }	
	public static string BundleID { get { return (string)UCBmanifest["bundleId"]; } }	
	public static string UnityVersion { get { return (string)UCBmanifest["unityVersion"]; } }	
	public static string XCodeVersion { get { return (string)UCBmanifest["xcodeVersion"]; } }	
	public static string CloudBuildTargetName { get { return (string)UCBmanifest["cloudBuildTargetName"]; } }	
}
