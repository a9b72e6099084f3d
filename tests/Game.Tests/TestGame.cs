using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game as boot/ does, against the server stand-in on a free loopback port, with
/// PlayerPrefs and Resources in a temp folder.
/// </summary>
public sealed class TestGame : IDisposable
{
	/// <summary>One port for the whole run: the game keeps its server client across restarts.</summary>
	static readonly int port = FreePort();

	readonly string folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	public GameServer.Server Server { get; private set; }

	/// <param name="seed">Changes the server's state before the game starts.</param>
	public TestGame(Action<JsonObject> seed = null, bool toHome = true)
	{
		Host.Reset();
		// A fresh player: the game's shared server client would still send the last game's credentials.
		typeof(GameManager).GetField("_service", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Server = new GameServer.Server(port);
		seed?.Invoke(Server.State);
		Server.Start();

		JsonObject settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json"))).AsObject();
		settings["PlayerPrefsFolder"] = Path.Combine(folder, "prefs");
		settings["ResourcesFolder"] = Path.Combine(folder, "resources");
		settings["AppInfo"]["liveUrl"] = Server.Url;
		settings["AppInfo"]["assetUrl"] = Server.Url + "bundles/";
		Boot.BootLoader.Register(settings.ToJsonString());
		SceneManager.LoadScene("BootLoader");
		if (toHome)
			Assert.True(RunUntil(() => Managers.Screen != null && Managers.Screen.CurrentScreen == TScreen.Home), "the game did not reach Home");
	}

	static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int free = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return free;
	}

	/// <summary>Runs frames until the condition holds; false if it still doesn't after maxFrames.</summary>
	public bool RunUntil(Func<bool> condition, int maxFrames = 20000)
	{
		return Host.RunUntil(condition, maxFrames);
	}

	/// <summary>Runs frames until a server reply has come and been handled.</summary>
	public T Call<T>(Action<Action<T>> call) where T : class
	{
		T result = null;
		call(r => result = r);
		Assert.True(RunUntil(() => result != null), "no reply reached the callback");
		return result;
	}

	/// <summary>Runs frames until a popup of this type is shown and the condition holds for it.</summary>
	public T Shown<T>(Func<T, bool> condition) where T : Popup
	{
		T popup = null;
		Assert.True(RunUntil(() => (popup = Managers.Popup.V2Container.GetComponentsInChildren<T>().FirstOrDefault(p => p.State == Popup.TState.Visible && condition(p))) != null), typeof(T).Name + " not shown");
		return popup;
	}

	/// <summary>Shuts the managers down as a restart does, so none keeps listening into the next game.</summary>
	public void Dispose()
	{
		GameObject managers = GameObject.FindGameObjectWithTag("Managers");
		if (managers != null) managers.GetComponent<Managers>().DestroyAllManagers();
		Host.Reset();
		Server.Stop();
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}
}
