/*
 * Exercises the manager framework. AbstractManagers finds the component behind each [Manager]
 * property, runs PreInit and Startup stage by stage, waits for logins, and then reports readiness.
 * Further tests cover how a reply reaches every manager and the HTTP form that SynapseServer
 * posts. The TestManager components record their calls in one static list, which Build clears
 * before it sets up a new object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using DorvaDex;
using DorvaDex.Data;
using UnityEngine;
using Xunit;

public class FrameworkTests
{
	/// <summary>
	/// Shared by every TestManager instance. Entries read "&lt;Type&gt;.PreInit" or
	/// "&lt;Type&gt;.Startup", in call order.
	/// </summary>
	static readonly List<string> calls = new List<string>();

	public abstract class TestManager : MonoBehaviour, IManager
	{
		public TManagerStatus Status { get; set; }
		public bool HoldStartup;
		public readonly List<JSONObject> Replies = new List<JSONObject>();
		public void PreInit() { calls.Add(GetType().Name + ".PreInit"); }
		/// <summary>
		/// With HoldStartup set, Startup leaves Status as it was, so the manager's stage cannot
		/// finish until a test sets Status to Started itself.
		/// </summary>
		public void Startup() { calls.Add(GetType().Name + ".Startup"); if (!HoldStartup) Status = TManagerStatus.Started; }
		public void Shutdown() { Status = TManagerStatus.Shutdown; }
		public void OnAPIResponse(JSONObject json) { Replies.Add(json); }
	}

	public class AudioTest : TestManager { }
	public class AuthTest : TestManager { }
	public class AppTest : TestManager { }
	public class StoreTest : TestManager { }

	public class TestManagers : AbstractManagers
	{
		public static bool LoginPending;
		/// <summary>
		/// Counts BeginLogin_Android calls. The first test expects exactly one while Auth is still
		/// held.
		/// </summary>
		public static int AndroidLogins;

		/// <summary>
		/// Properties with no InitStageArg start after every numbered stage; the asserts show Audio
		/// being set up before Store.
		/// </summary>
		[Manager()]
		public static AudioTest Audio { get; private set; }
		[Manager(InitStageArg = 1)]
		public static AuthTest Auth { get; private set; }
		[Manager(InitStageArg = 0)]
		public static AppTest App { get; private set; }
		/// <summary>
		/// CustomHookup names a private method of this class whose return value fills the property,
		/// here the StoreTest component.
		/// </summary>
		[Manager(CustomHookup = "FindStore")]
		public static IManager Store { get; private set; }

		/// <summary>
		/// While LoginPending is true, the framework holds back readiness even after every manager
		/// has started.
		/// </summary>
		protected override bool IsWaitingForLogins { get { return LoginPending; } }
		protected override void BeginLogin_Android() { AndroidLogins++; }
		private IManager FindStore() { return GetComponent<StoreTest>(); }
	}

	/// <summary>
	/// Auth holds its startup, so stage 1 stays unfinished until a test sets its Status.
	/// </summary>
	static GameObject Build()
	{
		Host.Reset();
		calls.Clear();
		TestManagers.AndroidLogins = 0;
		GameObject go = new GameObject("Managers");
		go.AddComponent<AudioTest>();
		go.AddComponent<AuthTest>().HoldStartup = true;
		go.AddComponent<AppTest>();
		go.AddComponent<StoreTest>();
		go.AddComponent<TestManagers>();
		return go;
	}

	[Fact]
	public void ManagersStartStageByStageUnstagedLastThenBecomeReadyOnce()
	{
		GameObject go = Build();
		int ready = 0;
		List<int> progress = new List<int>();
		Callback onReady = () => ready++;
		_MessengerCallbacks.Callback<int> onProgress = progress.Add;
		Messenger.AddListener(EngineEvents.MANAGERS_BECAME_READY, onReady);
		Messenger<int>.AddListener(EngineEvents.INIT_PROGRESS, onProgress);
		TestManagers.LoginPending = true;
		try
		{
			// Ten frames get through stage 0 and stage 1 only: App starts, then Auth, which holds,
			// while the unstaged Audio and Store wait.
			Assert.False(Host.RunUntil(() => AbstractManagers.IsReady, 10));
			Assert.Equal(new[] { "AppTest.PreInit", "AppTest.Startup", "AuthTest.PreInit", "AuthTest.Startup" }, calls);
			Assert.Same(go.GetComponent<AuthTest>(), TestManagers.Auth);
			Assert.Same(go.GetComponent<StoreTest>(), TestManagers.Store);
			// The Android login has already begun, even though Auth has not finished.
			Assert.Equal(1, TestManagers.AndroidLogins);

			go.GetComponent<AuthTest>().Status = TManagerStatus.Started;
			Assert.False(Host.RunUntil(() => AbstractManagers.IsReady, 10));
			// Releasing Auth lets the unstaged managers run, with PreInit for both before either
			// Startup.
			Assert.Equal(new[] { "AudioTest.PreInit", "StoreTest.PreInit", "AudioTest.Startup", "StoreTest.Startup" }, calls.GetRange(4, 4));

			TestManagers.LoginPending = false;
			Assert.True(Host.RunUntil(() => AbstractManagers.IsReady, 10));
			// Five more frames after readiness show that MANAGERS_BECAME_READY is broadcast once.
			Host.RunUntil(() => false, 5);
			Assert.Equal(1, ready);
			// Progress goes out as percentages, with 0 first and 100 last.
			Assert.Equal(new[] { 0, 25, 50, 100 }, progress);
		}
		finally
		{
			// Messenger is static, so listeners left registered would keep hearing broadcasts in
			// later tests.
			Messenger.RemoveListener(EngineEvents.MANAGERS_BECAME_READY, onReady);
			Messenger<int>.RemoveListener(EngineEvents.INIT_PROGRESS, onProgress);
		}
	}

	[Fact]
	public void ReplyReachesEveryManagerAndSetsGameTime()
	{
		GameObject go = Build();
		Host.RunFrame();
		JSONObject reply = new JSONObject("{\"result\":true,\"time\":1700000000}");

		AbstractManagers.DispatchAPIResponse(reply);

		foreach (TestManager manager in go.GetComponents<TestManager>())
			Assert.Same(reply, Assert.Single(manager.Replies));
		// GameTime comes from the reply's "time" field. The range allows for seconds passing while
		// the test runs.
		Assert.InRange(AbstractManagers.GameTime.seconds, 1700000000, 1700000002);
	}

	[Fact]
	public async Task CallAPIPostsArgsCommonFieldsAndCredentials()
	{
		// Binding port 0 lets the OS pick a free loopback port. The probe is then released so that
		// HttpListener can take the port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		try
		{
			// Registered callbacks add fields to every API form; this one adds test_common=42.
			SynapseServer.RegisterCommonAPIFields(form => form.AddField("test_common", 42));
			SynapseServer server = new SynapseServer("http://127.0.0.1:" + port + "/");
			server.SetCredentials("1001", "secret");

			Hashtable args = new Hashtable();
			args.Add("deck_id", 3);
			args.Add("skip", true);
			Task<HttpListenerContext> next = listener.GetContextAsync();
			// The call goes out as a POST to api.php with the message name in the query string.
			// The arguments become form fields, with true sent as "1".
			WWW www = server.CallAPI("setDeck", args);
			HttpListenerContext context = await next.WaitAsync(TimeSpan.FromSeconds(5));
			var fields = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
			using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
				writer.Write("{\"result\":true}");

			Assert.Equal("POST", context.Request.HttpMethod);
			Assert.Equal("/api.php?message=setDeck", context.Request.RawUrl);
			Assert.Equal("3", fields["deck_id"]);
			Assert.Equal("1", fields["skip"]);
			Assert.Equal("42", fields["test_common"]);
			Assert.Equal("1001", fields["user_id"]);
			Assert.Equal("secret", fields["password"]);
			// The Unity request completes only as host frames run, here within at most 300 frames.
			Assert.True(Host.RunUntil(() => www.isDone, 300));
			Assert.Equal("{\"result\":true}", www.text);

			next = listener.GetContextAsync();
			server.CallAPI("update", null);
			context = await next.WaitAsync(TimeSpan.FromSeconds(5));
			fields = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
			context.Response.Close();
			// With null args the form still carries the common field followed by user_id and
			// password, in that order. Keys before test_common are not checked.
			Assert.Equal(new[] { "test_common", "user_id", "password" }, fields.AllKeys.SkipWhile(k => k != "test_common"));
		}
		finally
		{
			listener.Stop();
		}
	}
}
