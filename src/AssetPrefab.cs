/*
 * Shows one prefab as the child of this object, taken from a given GameObject, from local
 * resources under a path prefix, or asynchronously from an asset bundle. Each request records its
 * parameters in the private fields and ends in OnLoadAsset. OnLoadAsset drops results whose asset
 * name no longer matches the latest request, parents and scales the new object, and passes it to
 * the optional callback.
 */
using System;
using UnityEngine;
using static Synodex.AssetBundleWrapper;
using LanviMex.Utils;

public class AssetPrefab : MonoBehaviour {
	// totaly optional callback for dealing with instantiated objects
	// note: it can (and probably will be called with a null parameter)
	private Action<GameObject> callback;
	private GameObject prefab;

	public bool DontClearOnLoad { get; set; }
	
	public void SetCallback(Action<GameObject> callback) {
		this.callback = callback;
	}

	private void ClearAsset() {
		foreach (Transform child in transform) {
			Destroy(child.gameObject);
		}
	}

	private string _assetName;
	private int _bundleID;
	private int _cardID;
	private int _cardLevel;
	private float _scale;
	private string _localPrefix;
	private string _loadingPrefab;
	/// <summary>
	/// Clears the request state before each load. _loadingPrefab is left as it is, and scale
	/// returns to 1 so a request without a scale is not resized by an earlier one.
	/// </summary>
	private void Reset() {
		_assetName = string.Empty;
		_bundleID = 0;
		_cardID = 0;
		_cardLevel = 0;
		_scale = 1;
		_localPrefix = string.Empty;
	}
	
	public void LoadAsset(GameObject asset) {
		if(!DontClearOnLoad)
			ClearAsset();
		Reset();
		_assetName = asset.name;
		OnLoadAsset(asset.name, GameObject.Instantiate(asset)as GameObject);
	}

	public void LoadAsset(ServiceAssetPrefabData assetData, string localPrefix = "Prefabs/", string loadingPrefab = "Prefabs/LoadWheel") {
		if (assetData == null)
			return;
		Reset();
		_assetName = assetData.assetName;
		_bundleID = assetData.assetBundleID;
		_cardID = assetData.assetCardID;
		_cardLevel = assetData.assetCardLevel;
		_scale = assetData.assetScale;
		_localPrefix = localPrefix;
		_loadingPrefab = loadingPrefab;
		LoadAsset();
	}
	
	public void LoadAsset( string assetName, int bundleID = 0, string localPrefix = "Prefabs/", string loadingPrefab = "Prefabs/LoadWheel") {
		Reset();
		_assetName = assetName;
		_bundleID = bundleID;
		_localPrefix = localPrefix;
		_loadingPrefab = loadingPrefab;
		LoadAsset();
	}

	private void LoadAsset () {
		if(!DontClearOnLoad)
			ClearAsset();
		if (_bundleID > 0) {
			// The spinner appears only while the bundle must still load and old children are being
			// cleared. It becomes a child, so the ClearAsset in OnLoadAsset removes it when the
			// result arrives.
			if(!DontClearOnLoad && !Managers.Assets.isBundleLoaded(_bundleID) && !string.IsNullOrEmpty(_loadingPrefab)){
				GameObject loadWheel = GameObject.Instantiate(ResourceCache.Load<GameObject>(_loadingPrefab))as GameObject;
				loadWheel.transform.parent = transform;
				loadWheel.transform.localPosition = Vector3.zero;
				loadWheel.SetActive(true);
				ScreenUtil.SetLayer(loadWheel, gameObject.layer);
			}
			Managers.Assets.loadAsset<GameObject> (_assetName, _bundleID, OnLoadAsset);
		} else {
			var asset = ResourceCache.Load<GameObject> (_localPrefix+_assetName);
			if (asset == null) {
				Debug.LogError ("Asset Prefab Data broken, prefab=" + _assetName);
				if (callback != null)
					callback.Invoke(null);
			} else {
				var item = GameObject.Instantiate (asset) as GameObject;
				OnLoadAsset (_assetName, item);
			}
		}
	}

	private void OnLoadAsset(string assetName, GameObject go) {
		// The name comparison discards a bundle result whose request was replaced in the meantime.
		// this != null uses Unity's destroyed-object check, so a component destroyed during the
		// load does not touch its transform.
		if (assetName == _assetName && this != null && transform != null) {
			prefab = go;
			if (go != null) {
				// Runs even with DontClearOnLoad set, so that flag only keeps old children while
				// loading; they are still replaced once a new object arrives.
				ClearAsset ();
				go.transform.parent = transform;
				go.transform.localPosition = Vector3.zero;
				// Applies a uniform scale from the request: for example, an assetScale of 0.5
				// gives a local scale of (0.5, 0.5, 0.5).
				go.transform.localScale = Vector3.one * _scale;
				go.SetActive(true);
				ScreenUtil.SetLayer(go, gameObject.layer);
				if(_cardID > 0 && go.GetComponent<CardViewFull>() != null){
					// A card level of 0 means unset and is shown as level 1.
					if(_cardLevel == 0)
						_cardLevel = 1;
					go.GetComponent<CardViewFull>().initialize (Managers.Card.GetCardByID(_cardID), _cardLevel);
					go.GetComponentInChildren<BoxCollider>().enabled = false;
				}
			} else if(!DontClearOnLoad)
				ClearAsset ();
			if(callback != null)
				callback.Invoke(prefab);
		} else if (go != null) {
			Destroy(go);
		}
	}
}
