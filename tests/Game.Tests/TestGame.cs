using System;
using System.IO;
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
		// A fresh install is a fresh process: the game's shared server client starts without the last game's credentials.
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

	public void Dispose()
	{
		Host.Reset();
		Server.Stop();
		try { Directory.Delete(folder, true); } catch (IOException) { }
	}
}
