using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using DorvaDex.Data;

namespace DorvaDex
{
	/// <summary>
	/// Finds the managers its static [Manager] properties name on its own GameObject and starts
	/// them stage by stage; unstaged managers start last.
	/// </summary>
	public abstract class AbstractManagers : MonoBehaviour
	{
		/// <summary>
		/// Stage 5: after Initialization (4) has brought the data file names, before Card (6).
		/// </summary>
		[Manager(InitStageArg = 5)]
		public static DataManager Data { get; private set; }

		public static bool IsReady { get; private set; }

		/// <summary>The scene a lost connection opens; its controller shuts the managers down and retries.</summary>
		[SerializeField]
		private string lostConnectionScene;

		private static List<IManager> _managers = new List<IManager>();

		protected virtual bool IsWaitingForLogins { get { return false; } }

		protected virtual void BeginLogin_iPhone() {}

		protected virtual void BeginLogin_Android() {}

		protected virtual void BeginLogin_Webplayer() {}

		private void Awake()
		{
			Messenger<string>.AddListener(EngineEvents.CONNECTION_WWW_ERROR, OnConnectionError);
			Messenger<string>.AddListener(EngineEvents.CONNECTION_BAD_RESPONSE, OnConnectionError);
		}

		private void OnDestroy()
		{
			Messenger<string>.RemoveListener(EngineEvents.CONNECTION_WWW_ERROR, OnConnectionError);
			Messenger<string>.RemoveListener(EngineEvents.CONNECTION_BAD_RESPONSE, OnConnectionError);
		}

		private void OnConnectionError(string error)
		{
			Debug.LogWarning("Connection lost: " + error);
			UnityEngine.SceneManagement.SceneManager.LoadScene(lostConnectionScene);
		}

		private IEnumerator Start()
		{
			IsReady = false;
			var staged = new List<KeyValuePair<int?, IManager>>();
			for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (PropertyInfo property in type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					ManagerAttribute attribute = (ManagerAttribute)Attribute.GetCustomAttribute(property, typeof(ManagerAttribute));
					if (attribute == null)
					{
						continue;
					}
					object manager = attribute.CustomHookup == null
						? GetComponent(property.PropertyType)
						: GetType().GetMethod(attribute.CustomHookup, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
					property.SetValue(null, manager);
					if (manager != null)
					{
						staged.Add(new KeyValuePair<int?, IManager>(attribute.InitStage, (IManager)manager));
					}
				}
			}
			staged = staged.OrderBy(x => x.Key ?? int.MaxValue).ToList();
			_managers = staged.Select(x => x.Value).ToList();

			switch (Application.platform)
			{
			case RuntimePlatform.IPhonePlayer: BeginLogin_iPhone(); break;
			case RuntimePlatform.Android: BeginLogin_Android(); break;
			case RuntimePlatform.WebGLPlayer: BeginLogin_Webplayer(); break;
			}

			Messenger<int>.Broadcast(EngineEvents.INIT_PROGRESS, 0);
			int started = 0;
			foreach (var stage in staged.GroupBy(x => x.Key))
			{
				List<IManager> managers = stage.Select(x => x.Value).ToList();
				managers.ForEach(x => x.PreInit());
				managers.ForEach(x => x.Startup());
				while (managers.Any(x => x.Status != TManagerStatus.Started))
				{
					yield return null;
				}
				started += managers.Count;
				Debug.Log("Started " + string.Join(", ", managers.Select(x => x.GetType().Name)));
				Messenger<int>.Broadcast(EngineEvents.INIT_PROGRESS, 100 * started / staged.Count);
			}

			// KongGameObject takes the first login only while the managers are not ready.
			while (IsWaitingForLogins)
			{
				yield return null;
			}

			IsReady = true;
			Messenger.Broadcast(EngineEvents.MANAGERS_BECAME_READY);
		}

		public static void DispatchAPIResponse(JSONObject json)
		{
			if (json.HasField("time"))
			{
				GameTime.Set(json.ToJSONLong("time"));
			}
			foreach (IManager manager in _managers)
			{
				manager.OnAPIResponse(json);
			}
		}

		/// <summary>
		/// Shuts every manager down and destroys this object with them; IsReady keeps its value
		/// until a new set starts.
		/// </summary>
		public void DestroyAllManagers()
		{
			foreach (IManager manager in _managers)
			{
				manager.Shutdown();
			}
			_managers = new List<IManager>();
			Destroy(gameObject);
			Messenger.Broadcast(EngineEvents.MANAGERS_SHUTDOWN);
		}

		/// <summary>
		/// The server's clock in Unix seconds, taken from the "time" field of its replies and run on
		/// by the local clock; the local clock until the first reply.
		/// </summary>
		public static class GameTime
		{
			private static long _offset;

			public static long seconds { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + _offset; } }

			internal static void Set(long serverSeconds)
			{
				_offset = serverSeconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			}
		}

		public static class WWW
		{
			public static UnityEngine.WWW Begin(string url)
			{
				return new UnityEngine.WWW(url);
			}

			public static UnityEngine.WWW LoadFromCacheOrDownload(string url, int version)
			{
				return UnityEngine.WWW.LoadFromCacheOrDownload(url, version);
			}
		}
	}
}
