/*
 * Checks what the game sends out by capturing the console, where analytics hits, external calls
 * and log lines are printed. Counting exact text shows each hit is sent only once across starts,
 * is absent offline (no config server) or with tracking off, and that Kongregate stats follow the
 * API's loaded callback. Tests restart the game several times within one capture, so counts cover
 * every start.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class OnlineTests
{
	private static int Count (StringWriter output, string text)
	{
		// Regex.Escape makes the text match literally, and Matches counts occurrences that do not
		// overlap.
		return Regex.Matches(output.ToString(), Regex.Escape(text)).Count;
	}

	[Fact]
	public void StartSendsInitAndSystemInfoOnceThenThePagesAndButtons ()
	{
		using (new ConfigServer()) {
			StringWriter output = Game.CaptureOutput();
			Game.StartReturning("0", "web", "http://www.example.com/game.html");
			PlayerHost.Press("ButtonAppStore");

			// The host and Init title come from the page URL the web player was given.
			Assert.Equal(1, Count(output, "host=\"www.example.com\" path=\"/Init\" title=\"Init\""));
			Assert.Equal(1, Count(output, "action=\"ScreenDPI\""));
			Assert.Equal(1, Count(output, "path=\"/Title\""));
			Assert.Equal(1, Count(output, "category=\"Button\" action=\"App Store\""));

			Game.StartReturning();
			// A second start, on mobile, adds exactly one hit with screen="Init".
			Assert.Equal(1, Count(output, "screen=\"Init\""));
		}
	}

	[Fact]
	public void NothingIsSentOfflineOrWithTrackingOff ()
	{
		StringWriter output = Game.CaptureOutput();
		Game.StartReturning("0", "web", "http://www.example.com/game.html");
		PlayerHost.Press("ButtonAppStore");
		// With no config server the game is offline, and no analytics line is printed.
		Assert.Equal(0, Count(output, "[Analytics]"));

		using (new ConfigServer()) {
			string prefs = Game.NewPrefs("keyLevelsComplete", "0");
			PlayerHost.Start("web", "http://www.example.com/game.html", prefs);
			PlayerHost.Wait(3);
			// Tracking is switched off after the first online start has sent its hits.
			AnalyticsController.analyticsTrackingEnabled = false;
			PlayerHost.Press("ButtonAppStore");

			PlayerHost.Start("web", "http://www.example.com/game.html", prefs);
			PlayerHost.Wait(3);
			PlayerHost.Press("ButtonAppStore");
			// The counts cover both online starts, and App Store is never sent.
			Assert.Equal(1, Count(output, "path=\"/Init\""));
			Assert.Equal(1, Count(output, "action=\"ScreenDPI\""));
			Assert.Equal(1, Count(output, "path=\"/Title\""));
			Assert.Equal(0, Count(output, "action=\"App Store\""));
		}
	}

	[Fact]
	public void ClientIdIsKeptAcrossARestart ()
	{
		using (new ConfigServer()) {
			string prefs = Game.NewPrefs("keyLevelsComplete", "0");
			PlayerHost.Start("mobile", null, prefs);
			string id = PlayerPrefs.GetString("keyAnalyticsClientID");
			// Restarting with the same prefs file keeps the client id.
			PlayerHost.Start("mobile", null, prefs);
			PlayerHost.Wait(3);
			Assert.Equal(id, PlayerPrefs.GetString("keyAnalyticsClientID"));
		}
	}

	[Fact]
	public void KongregateGetsThePlayersStats ()
	{
		StringWriter output = Game.CaptureOutput();
		Game.StartReturning("0,10,11,12,20", "web", "http://www.example.com/game.html");
		// A URL outside Kongregate makes no external calls.
		Assert.Equal(0, Count(output, "[External"));

		PlayerHost.Start("web", "http://www.kongregate.com/games/maker/transmission", Game.NewPrefs("keyLevelsComplete", "0,10,11,12,20", "keyObjectives", "3,4,5"));
		PlayerHost.Wait(3);
		Assert.Equal(1, Count(output, "kongregateUnitySupport.initAPI('KongregateAPI', 'OnKongregateAPILoaded')"));
		// Kongregate's URL only loads its API; no stats are submitted until the callback arrives.
		Assert.Equal(0, Count(output, "[ExternalCall]"));

		PlayerHost.Send("KongregateAPI", "OnKongregateAPILoaded", "{\"user_id\":1}");
		Assert.True(KongregateAPI.instance.IsConnected);
		// The loaded callback connects and submits 25 stats, each listed one exactly once;
		// levelsComplete 5 and objectivesComplete 3 match the prefs' lists.
		Assert.Equal(25, Count(output, "[ExternalCall] kongregate.stats.submit("));
		foreach (string stat in new[] { "stars, 7", "levelsComplete, 5", "objectivesComplete, 3", "threeStarLevelsComplete, 1",
			"telegraphComplete, 1", "telephoneComplete, 0", "computerUnlocked, 1", "broadcastUnlocked, 0", "telegraphAllStars, 0" }) {
			Assert.Equal(1, Count(output, "kongregate.stats.submit(" + stat + ")"));
		}
	}

	[Fact]
	public void MobileSignInIsRefusedAndTheGameGoesOn ()
	{
		using (new ConfigServer()) {
			StringWriter output = Game.CaptureOutput();
			ApplicationController controller = Game.StartReturning();

			// Mobile sign-in fails with a logged message, and the game still reaches the title.
			Assert.Contains("Social: Failed to connect", output.ToString());
			Assert.False(Social.localUser.authenticated);
			Assert.Equal("Title", controller.currentLocation.viewName);
		}
	}
}
