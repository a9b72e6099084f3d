/*
 * Tracks the server's list of downloadable asset bundles and loads, precaches and unloads them.
 * OnAPIResponse stores the list. Startup, and later level-ups, run LoadBundles, which adds a
 * wrapper to bundleMap for each new id and precaches allowed preload bundles one after another.
 * Startup also loads a localization source and an inline-icon sprite asset from bundles named in
 * player config, marking each bundle persistent while it loads. Leaving a screen unloads loaded
 * non-persistent bundles except keepBundleIDs. Screen and bundle messages refresh the loading
 * percentage.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using LanviMex.Utils;
using UnityEngine;
using DorvaDex;
using DorvaDex.Data;
using I2.Loc;
using TMPro;

namespace Synodex {
[AddComponentMenu("Synodex/Managers/Asset Bundle Manager")]
public class AssetBundleManager : AbstractManager {

	public TextMeshPro LoadingText;
	List<ServiceAssetBundleData> _assetBundles;
	/// <summary>
	/// Entries are added but never removed here; only Shutdown replaces the whole map.
	/// </summary>
	Dictionary<int, AssetBundleWrapper> bundleMap = new Dictionary<int, AssetBundleWrapper>(); // key is the asset bundle id

	/// <summary>
	/// Set before navigating away to spare those bundles, and cleared after each screen-change
	/// unload.
	/// </summary>
	public int[] keepBundleIDs { get; set; }
	public bool isLoadingInProgress
	{
		get
		{
			// Precaching loads are ignored, so waiting on this covers only loads requested
			// directly.
			return bundleMap.Any(x => x.Value.isLoading() && !x.Value.isPrecaching());
		}
	}
	public int totalBundlesCount
	{
		get
		{
			// Denominator of the loading percentage: every bundle the player's level allows,
			// preload or not.
			return _assetBundles.Count(x => x.minLevel <= Managers.Player.Level);
		}
	}
	public int cachedBundlesCount
	{
		get
		{
			return bundleMap.Count(x => x.Value.isCached());
		}
	}
	public int loadedBundlesCount
	{
		get
		{
			return bundleMap.Count(x => x.Value.isLoaded());
		}
	}
	public override void PreInit()
	{
	}

	public override void Startup()
	{
		StartCoroutine(StartupRoutine());
	}

	IEnumerator StartupRoutine()
	{
		// Reuses the list stored by OnAPIResponse, so that response must arrive before Startup.
		LoadBundles(_assetBundles);
		StartCoroutine(LoadLanguages());
		StartCoroutine(LoadInlineTextIcons());

		_status = TManagerStatus.Started;
		yield break;
	}

	void OnEnable()
	{
		Messenger.AddListener("PLAYER_DATA_UPDATED", OnPlayerDataUpdated);
		Messenger.AddListener("SCREEN_NAVIGATING_AWAY", OnScreenNavigatingAway);
		Messenger.AddListener("SCREEN_LOADED", OnLoadingProgress);
		Messenger<int>.AddListener("BUNDLE_LOADED", OnLoadingProgress);
	}

	void OnDisable()
	{
		Messenger.RemoveListener("PLAYER_DATA_UPDATED", OnPlayerDataUpdated);
		Messenger.RemoveListener("SCREEN_NAVIGATING_AWAY", OnScreenNavigatingAway);
		Messenger.RemoveListener("SCREEN_LOADED", OnLoadingProgress);
		Messenger<int>.RemoveListener("BUNDLE_LOADED", OnLoadingProgress);
	}

	public override void Shutdown()
	{
		FlushMemory();
		bundleMap = new Dictionary<int, AssetBundleWrapper>();
		_status = TManagerStatus.Shutdown;
	}

	#region API

	public override void OnAPIResponse(JSONObject json)
	{
		JSONObject assetBundlesObj;
		if (json.TryGetField("asset_bundles", out assetBundlesObj))
		{
			_assetBundles = assetBundlesObj.ToJSONList<ServiceAssetBundleData>();
			// Before Startup the list is only stored; StartupRoutine loads it.
			if (_status == TManagerStatus.Started)
			{
				LoadBundles(_assetBundles);
			}
		}
	}

	#endregion

	#region Events

	protected void OnPlayerDataUpdated()
	{
		// Re-running on level-up lets bundles that the new level allows be precached. Known ids
		// keep their wrappers, because setupBundle skips them.
		if (Managers.Player.GainedLevel && _assetBundles != null)
		{
			LoadBundles(_assetBundles);
		}
	}

	void OnScreenNavigatingAway()
	{
		// Unloads assets too, but keeps persistent bundles and the ids in keepBundleIDs.
		UnloadBundles(true, keepBundleIDs, false); 
		keepBundleIDs = null;
	}

	#endregion

	/// <summary>
	/// Estimates texture memory in whole megabytes. It skips textures with the listed hide-flag
	/// sets and those under 128 pixels on either side. Example: a 1024×1024 texture in a default
	/// format counts 4 bytes per pixel, giving 4,194,304 bytes, which is 4 MB. Integer division
	/// truncates, so totals under 1 MB return 0.
	/// </summary>
	public int usedTextureMemory ()
	{
		var textures = Resources.FindObjectsOfTypeAll<Texture2D>();
		
		int memory = 0;
		int memoryLowRes = 0;

		var missedTextures = 0;
		var hideFlagsPersistent = HideFlags.HideAndDontSave;
		var hideFlagsPersistent1 = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
		var hideFlagsPersistent2 = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;
		foreach (Texture2D t in textures)
		{
			if (t.hideFlags==hideFlagsPersistent || t.hideFlags==hideFlagsPersistent1  || t.hideFlags==hideFlagsPersistent2)
				continue;
			if (t.width<128 || t.height<128)
				continue;
			missedTextures ++;
			float bytesPerPixel;
			switch(t.format) {
			case TextureFormat.Alpha8: //	 Alpha-only texture format, 8 bit integer.
				bytesPerPixel = 1;
				break;

			case TextureFormat.ETC2_RGBA8:	//	ETC2 RGBA compressed.
			case TextureFormat.PVRTC_RGBA4: //	PowerVR (iOS) 4 bits/pixel compressed.
				bytesPerPixel = 2.5f; //rough estimation
				break;

			default:
				bytesPerPixel = 4; //rgba, argb etc
				break;
			}
			
			var memSize = Mathf.RoundToInt(t.height*t.width*bytesPerPixel);
			
			memory += memSize;
		}
		return memory / 1024 / 1024;
	}

	public IEnumerator WaitForLoading(bool cachedOnly = false)
	{
		if (cachedOnly)
		{
			// With cachedOnly, waits only while some bundle is both loading and cached.
			while (bundleMap.Any(x => x.Value.isLoading() && x.Value.isCached()))
			{
				yield return null;
			}
		}
		else
		{
			while (isLoadingInProgress)
			{
				yield return null;
			}
		}
	}
	
	#region AssetBundle management and loading

	void LoadBundles (List<ServiceAssetBundleData> assetBundles)
	{
		_assetBundles = assetBundles;
		foreach (var bundle in _assetBundles)
		{
			setupBundle(bundle);
		}

		StartCoroutine(PrecacheBundles());
	}

	IEnumerator LoadLanguages()
	{
		if(Managers.Player == null || Managers.Player.ConfigData == null)
		{
			yield break;
		}

		int i2BundleID = Managers.Player.ConfigData.LocalizationBundleID;
		if (i2BundleID > 0)
		{
			bool done = false;
			// Marked persistent so screen-change unloading keeps it during the download. The flag
			// is cleared after the merge, but it stays set if the callback returns early.
			_assetBundles.Find(x => x.id == i2BundleID).persistent = true;
			var time = Time.time;
			loadAsset<LanguageSource>("I2Languages", i2BundleID,(name, source) => {
				Debug.LogFormat("Downloaded localization in {0} sec", Time.time - time);
				time = Time.time;
				done = true;
				// done is set before these checks, so the waiting loop ends even when no source
				// came back.
				if (source == null || I2.Loc.LocalizationManager.Sources.Count == 0) return;

				var categories = source.GetCategories();
				foreach (var category in categories)
				{
					Debug.LogWarning("Updating localization: "+category);
					var csv = source.Export_CSV(category, ',');
					// Each category is exported from the downloaded source as CSV and merged into
					// the first loaded source.
					var result = I2.Loc.LocalizationManager.Sources[0].Import_CSV (category, csv, eSpreadsheetUpdateMode.Merge, ',');
				}
				Debug.LogFormat("Localization applied in {0} sec", Time.time - time);
				_assetBundles.Find(x => x.id == i2BundleID).persistent = false;
				Messenger.Broadcast("LOCALIZATION_UPDATED");
			});
			
			while (!done) yield return null;
		}
	}


	IEnumerator LoadInlineTextIcons()
	{
		//default
		TMP_Settings.defaultSpriteAsset = Resources.Load<TMP_SpriteAsset>("Sprites/DefaultInlineTextIcons");

		if(Managers.Player == null || Managers.Player.ConfigData == null || Managers.Player.ConfigData.InlineTextIconsAsset == null)
		{
			yield break;
		}

		ServiceAssetPrefabData prefab = Managers.Player.ConfigData.InlineTextIconsAsset;
		bool done = false;
		_assetBundles.Find(x => x.id == prefab.assetBundleID).persistent = true;
		loadAsset<TMP_SpriteAsset>(prefab.assetName, prefab.assetBundleID, (name, asset) => {
			TMP_Settings.defaultSpriteAsset = asset;
			done = true;
		});
		
		while (!done) yield return null;
	}

	void setupBundle(ServiceAssetBundleData data)
	{
		// Duplicate ids are ignored, which keeps the existing wrapper and its load state.
		if(!bundleMap.ContainsKey(data.id)) //create bundle
		{
			var bundle = new AssetBundleWrapper(data);
			bundleMap[data.id] = bundle;
		}
	}

	void OnLoadingProgress()
	{
		OnLoadingProgress(0);
	}

	void OnLoadingProgress(int bundleID)
	{
		// Integer percentage: 3 cached out of 8 allowed gives 300 / 8 = 37%.
		LoadingText.text = LocalizationUtil.getLocalizedString("UI Test/Loading", string.Empty)+": "+100*cachedBundlesCount/(totalBundlesCount)+"%";
		// The loading text shows only while some allowed bundle is uncached and the current screen
		// is neither Intro nor None.
		if(cachedBundlesCount < totalBundlesCount && Managers.Screen.CurrentScreen != TScreen.Intro && Managers.Screen.CurrentScreen != TScreen.None)
		{
			LoadingText.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			LoadingText.transform.parent.gameObject.SetActive(false);
		}


	}

	IEnumerator PrecacheBundles()
	{
		OnLoadingProgress();
		foreach (var data in _assetBundles) 
		{
			if(data.preload && data.minLevel <= Managers.Player.Level 
				&& !bundleMap[data.id].isLoaded() && !bundleMap[data.id].isLoading() && !bundleMap[data.id].isCached())
			{
				// yield return makes each load finish before the next starts. The argument is
				// false for bundle id 1 and for required bundles, and true otherwise.
				yield return StartCoroutine(bundleMap[data.id].Coroutine_LoadBundle ((data.id != 1 && !data.required)));//we have an exception for lobby and required bundles
			}
		}
	}

	AssetBundleWrapper getBundle (int bundleID)
	{
		if(!bundleMap.ContainsKey(bundleID))
		{
			// Unknown ids are logged, and callers treat the null return as "not present".
			DorvaDex._Log<DorvaDex.SLog.Assets>.Error(DorvaDex.SLog.Assets.AssetBundleIsNotPresentInDownloadQueue, bundleID);
			return null;
		}
		return bundleMap[bundleID];
	}

	public void loadBundle(int bundleID)
	{
		var bundle = getBundle(bundleID);
		if(bundle == null)
			return;
		
		if(!bundle.isLoaded())
		{
			StartCoroutine (bundle.Coroutine_LoadBundle (false));
		}
	}

	public void loadAsset<T>(string name, int bundleID, AssetBundleWrapper.CallbackAsset<T> callback) where T : UnityEngine.Object
	{
		var bundle = getBundle(bundleID);
		if(bundle == null)
		{
			// The callback still runs, with a null asset, so waits such as LoadLanguages still
			// finish.
			if(callback != null)
				callback(name, null);
			return;
		}
		
		if(!bundle.isLoaded()) //wasn't automatically loaded, forcing it to get loaded
		{
			// The bundle load and the asset load run as separate coroutines, started back to back.
			loadBundle(bundleID);
		}

		StartCoroutine (bundle.Coroutine_LoadAsset(name, callback));
	}

	public bool isBundleLoaded(int bundleID)
	{
		var bundle = getBundle(bundleID);
		if(bundle == null)
			return false;
		
		return bundle.isLoaded();
	}

	public bool isBundleCached(int bundleID)
	{
		var bundle = getBundle(bundleID);
		if(bundle == null)
			return false;
		
		return bundle.isCached();
	}

	public bool UnloadBundle (int bundle_id, bool unloadAssets)
	{
		// Returns false for unknown ids and for bundles that are not loaded.
		if (bundleMap.ContainsKey (bundle_id) && bundleMap [bundle_id].isLoaded ()) {
			var bundle = bundleMap [bundle_id];
			bundle.unload (unloadAssets);
			return true;
		}
		return false;
	}

	public void FlushMemory()
	{
		// Unloads every loaded bundle, persistent ones included, with no exclusions.
		UnloadBundles(true, null, true);
	}

	public void UnloadBundles(bool unloadAssets, int[] excludeIDs = null, bool unloadPersistent = false)
	{
		foreach (var bundle in bundleMap) 
		{
			// Exclusions are checked first, then persistence, and only loaded bundles are
			// unloaded.
			if (excludeIDs != null && excludeIDs.Contains (bundle.Key))
				continue;
			if (!unloadPersistent && bundle.Value.isPersistent ())
				continue;
			if (bundle.Value.isLoaded ())
				UnloadBundle(bundle.Key, unloadAssets);
		}
	}

	#endregion

}
}
