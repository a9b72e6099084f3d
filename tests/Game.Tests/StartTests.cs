/*
 * Boots the whole game through TestGame and checks sign-in, data loading and failure paths: a
 * refused password, a change of server version, a stopped server and an empty reply. Each failure
 * case changes or stops the server after a normal boot, then runs frames until the game shows its
 * popup or switches scene.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using DorvaDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootSignsInLoadsTheDataAndReachesHome()
	{
		List<int> progress = new List<int>();
		int ready = 0;
		_MessengerCallbacks.Callback<int> onProgress = p => progress.Add(p);
		Callback onReady = () => ready++;
		// The listeners are added before TestGame boots, so that the first progress report and the
		// single readiness broadcast are caught.
		Messenger<int>.AddListener("INIT_PROGRESS", onProgress);
		Messenger.AddListener("MANAGERS_BECAME_READY", onReady);
		try
		{
			using (TestGame game = new TestGame())
			{
				Assert.True(AbstractManagers.IsReady);
				Assert.Equal(1, ready);
				Assert.Equal(0, progress.First());
				Assert.Equal(100, progress.Last());
				// Progress must never go down between reports.
				Assert.Equal(progress.OrderBy(p => p), progress);
				// Every public static property of Managers whose type is an IManager must have
				// reached Started.
				foreach (PropertyInfo p in typeof(Managers).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(p => typeof(IManager).IsAssignableFrom(p.PropertyType)))
					Assert.True(((IManager)p.GetValue(null)).Status == TManagerStatus.Started, p.Name + " did not start");

				Assert.Equal((string)game.Server.State["account"]["user_id"], Managers.Authentication.UserID);
				Assert.Equal((int)game.Server.State["user_data"]["money"], Managers.Player.SoftCurrency);
				Assert.Equal("Scout", Managers.Card.GetCardByID(10001).Name);
				Assert.NotEmpty(Managers.Deck.Inventory);
				// Once recordEvent calls are filtered out, the game's first two calls must be
				// getUserAccount and then init.
				Assert.Equal(new[] { "getUserAccount", "init" }, game.Server.Calls.Where(c => c != "recordEvent").Take(2));
			}
		}
		finally
		{
			Messenger<int>.RemoveListener("INIT_PROGRESS", onProgress);
			Messenger.RemoveListener("MANAGERS_BECAME_READY", onReady);
		}
	}

	[Fact]
	public void CredentialsTheServerRefusesShowItsMessageAndGoNoFurther()
	{
		using (TestGame game = new TestGame())
		{
			// After the stored password changes, the server refuses the restarted game's sign-in.
			lock (game.Server.State) game.Server.State["account"]["password"] = "changed";
			Startup.RestartGame();
			Assert.True(game.RunUntil(() => Object.FindObjectOfType<MessagePopup>() != null && Object.FindObjectOfType<MessagePopup>().Message.text == "Your sign-in was refused."));
			// Up to 300 frames give the game time to reach Home, which it must not do.
			game.RunUntil(() => Managers.Screen.CurrentScreen == TScreen.Home, 300);
			Assert.NotEqual(TScreen.Home, Managers.Screen.CurrentScreen);
			Assert.NotEqual(TManagerStatus.Started, Managers.Initialization.Status);
		}
	}

	[Fact]
	public void AnotherServerVersionShowsTheRefreshMessageAndRestarts()
	{
		using (TestGame game = new TestGame())
		{
			// Changing the server's version makes the next GetVersion reply differ from the one
			// the game booted with.
			lock (game.Server.State) game.Server.State["version"] = "2";
			Managers.Initialization.GetVersion();

			Assert.True(game.RunUntil(() => Object.FindObjectOfType<MessagePopup>() != null));
			Assert.Contains("will refresh now", Object.FindObjectOfType<MessagePopup>().Message.text);
			// The restart reloads the BootLoader scene with the managers torn down, so
			// Managers.Screen reads null.
			Assert.True(game.RunUntil(() => SceneManager.GetActiveScene().name == "BootLoader" && Managers.Screen == null));
		}
	}

	[Fact]
	public void AnUnreachableServerSendsTheConnectionErrorAndNoCallback()
	{
		using (TestGame game = new TestGame())
		{
			string error = null;
			_MessengerCallbacks.Callback<string> onError = e => error = e;
			Messenger<string>.AddListener("CONNECTION_WWW_ERROR", onError);
			// With the server stopped, the request fails to connect and the error goes out through
			// CONNECTION_WWW_ERROR.
			game.Server.Stop();
			bool called = false;
			Managers.Mailbox.GetMailMessages(r => called = true);
			Assert.True(game.RunUntil(() => error != null));
			// Thirty more frames confirm that the mail callback is never called.
			game.RunUntil(() => called, 30);
			Messenger<string>.RemoveListener("CONNECTION_WWW_ERROR", onError);
			Assert.False(called);
			Assert.Equal("LostConnection", SceneManager.GetActiveScene().name);
		}
	}

	[Fact]
	public void AnUnreadableReplyOpensTheLostConnectionSceneAndNoCallback()
	{
		using (TestGame game = new TestGame())
		using (HttpListener empty = new HttpListener())
		{
			game.Server.Stop();
			empty.Prefixes.Add(game.Server.Url);
			empty.Start();
			// A second listener on the server's URL answers the first request with an empty body.
			// The catch covers EndGetContext throwing when the listener is disposed before a
			// request arrives.
			empty.BeginGetContext(r => { try { empty.EndGetContext(r).Response.Close(); } catch (System.Exception) { } }, null);
			bool called = false;
			Managers.Mailbox.GetMailMessages(r => called = true);
			Assert.True(game.RunUntil(() => SceneManager.GetActiveScene().name == "LostConnection"));
			Assert.False(called);
		}
	}
}
