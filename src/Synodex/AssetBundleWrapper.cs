/*
 * Wraps one asset bundle described by a ServiceAssetBundleData record: it picks where to fetch the
 * bundle from, downloads it through the version cache in a coroutine, and hands out assets from
 * it. Coroutine_LoadBundle either keeps the bundle and broadcasts BUNDLE_LOADED with its id, or,
 * in precache mode, unloads it at once so only the cache is filled. Coroutine_LoadAsset waits for
 * that load to finish before reading from the bundle, and the loading flag ties the two together.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;

namespace Synodex
{
	public class AssetBundleWrapper
	{
		public delegate void CallbackAsset<T>(string assetName, T asset) where T : UnityEngine.Object;

		protected AssetBundle assetBundle = null;
		protected ServiceAssetBundleData data = null;
		protected bool loading = false;
		protected bool precaching = false;
		private bool _isCached = false;

		public AssetBundleWrapper(ServiceAssetBundleData data)
		{
			this.data = data;
		}

		private string _bundleUrl
		{
			get
			{
				string url = (AppInfo.DevMode ? Path.Combine(AppInfo.AssetUrl, "dev/") : AppInfo.AssetUrl);
				url = Path.Combine(url, data.name);
				
				string localPath = Application.streamingAssetsPath + "/AssetBundles/" + data.name;

				if (!Application.isEditor && Application.platform == RuntimePlatform.Android)
				{
					if (data.name == "bundle-1_unity5_3_5_android")
					{
						url = localPath;
					}
				}
				else
				{
					if (System.IO.File.Exists(localPath))
					{
						url = "file://" + localPath;
					}
				}

				return url;
			}
		}

		public bool isPrecaching()
		{
			return precaching;
		}

		public bool isLoading()
		{
			return loading;
		}

		public bool isLoaded()
		{
			return assetBundle != null;
		}

		public bool isCached()
		{
			return Caching.IsVersionCached(_bundleUrl, data.version);
		}

		public bool isPersistent()
		{
			return data.persistent;
		}

		public IEnumerator Coroutine_LoadBundle(bool precache = false)
		{
			// The flag is set before the guard, so a call made during a running load still decides
			// whether that load keeps or unloads its bundle.
			precaching = precache;

			if (loading)
			{
				yield break;
			}

			loading = true;
			bool cached = isCached();
			float time = Time.time;
			Debug.Log(string.Format("Bundle ID={0} is downloading from url={1}", data.id, _bundleUrl));

			string error = null;

			// Reuses the cached copy stored under data.version when there is one; otherwise it
			// downloads the bundle and caches it.
			WWW www = DorvaDex.AbstractManagers.WWW.LoadFromCacheOrDownload(_bundleUrl, data.version);
			yield return www;

			if (www.error != null)
			{
				error = www.error;
			}
			else
			{
				assetBundle = www.assetBundle;
			}

			Debug.Log(string.Format("Bundle ID={0} finished downloading in {1} sec (cached={2})", data.id, Time.time - time, cached));

			// On error the bundle field keeps its previous value and no broadcast is sent; loading
			// is still cleared below.
			if (error != null)
			{
				Debug.LogError(string.Format("Bundle ID={0} download had an error: {1}", data.id, error));
			}

			if (assetBundle != null)
			{
				if (precaching)
				{
					assetBundle.Unload(true);
				}
				else
				{
					Messenger<int>.Broadcast("BUNDLE_LOADED", data.id);
				}
			}

			loading = false;
		}

		public void unload(bool unloadAssets = true)
		{
			if (assetBundle == null)
			{
				return;
			}

			// With true, objects already loaded from the bundle are destroyed as well.
			assetBundle.Unload(unloadAssets);
			assetBundle = null;
		}

		/// <summary>
		/// Waits for a running load of the bundle, then needs it loaded. The callback always runs,
		/// possibly with a null asset.
		/// </summary>
		public IEnumerator Coroutine_LoadAsset<T>(string name, CallbackAsset<T> callback) where T : UnityEngine.Object
		{
			T asset = null;

			// Polls once per frame until a running bundle load ends.
			while (loading)
			{
				yield return null;
			}

			AssetBundleRequest abr = assetBundle.LoadAssetAsync<T>(name);
			yield return abr;
			if (abr.asset != null)
			{
				asset = abr.asset as T;
			}

			if (asset == null) 
			{
				// The fallback gives a copy of a prefab, which callers own as they would a loaded
				// asset, or looks T up as a component on it, so only GameObject and component types
				// can be found there.
				GameObject prefab = Resources.Load<GameObject>(name);
				if (prefab != null)
				{
					if (typeof(T) == typeof(GameObject))
					{
						asset = UnityEngine.Object.Instantiate(prefab) as T;
					}
					else if (typeof(Component).IsAssignableFrom(typeof(T)))
					{
						asset = prefab.GetComponent(typeof(T)) as T;
					}
				}
				if (asset != null)
				{
					Debug.LogWarning(string.Format("Could not load '{0}' from the bundle, resorting to resource folder.", name));
				}
			}

			callback(name, asset);
		}
	}
}
