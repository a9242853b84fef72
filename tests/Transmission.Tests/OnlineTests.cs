using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class OnlineTests
{
	private static int Count (StringWriter output, string text)
	{
		return Regex.Matches(output.ToString(), Regex.Escape(text)).Count;
	}

	[Fact]
	public void StartSendsInitAndSystemInfoOnceThenThePagesAndButtons ()
	{
		using (new ConfigServer()) {
			StringWriter output = Game.CaptureOutput();
			Game.StartReturning("0", "web", "http://www.example.com/game.html");
			PlayerHost.Press("ButtonAppStore");

			Assert.Equal(1, Count(output, "host=\"www.example.com\" path=\"/Init\" title=\"Init\""));
			Assert.Equal(1, Count(output, "action=\"ScreenDPI\""));
			Assert.Equal(1, Count(output, "path=\"/Title\""));
			Assert.Equal(1, Count(output, "category=\"Button\" action=\"App Store\""));

			Game.StartReturning();
			Assert.Equal(1, Count(output, "screen=\"Init\""));
		}
	}

	[Fact]
	public void NothingIsSentOfflineAndWithTrackingOffOnlyTheStart ()
	{
		StringWriter output = Game.CaptureOutput();
		Game.StartReturning("0", "web", "http://www.example.com/game.html");
		PlayerHost.Press("ButtonAppStore");
		Assert.Equal(0, Count(output, "[Analytics]"));

		using (new ConfigServer()) {
			string prefs = Game.NewPrefs("keyLevelsComplete", "0");
			PlayerHost.Start("web", "http://www.example.com/game.html", prefs);
			PlayerHost.Wait(3);
			AnalyticsController.analyticsTrackingEnabled = false;
			PlayerHost.Press("ButtonAppStore");

			PlayerHost.Start("web", "http://www.example.com/game.html", prefs);
			PlayerHost.Wait(3);
			PlayerHost.Press("ButtonAppStore");
			Assert.Equal(2, Count(output, "path=\"/Init\""));
			Assert.Equal(2, Count(output, "action=\"ScreenDPI\""));
			Assert.Equal(1, Count(output, "path=\"/Title\""));
			Assert.Equal(0, Count(output, "action=\"App Store\""));
		}
	}

	[Fact]
	public void ClientIdIsKeptAndRenewedByClearData ()
	{
		using (new ConfigServer()) {
			string prefs = Game.NewPrefs("keyLevelsComplete", "0");
			PlayerHost.Start("mobile", null, prefs);
			string id = PlayerPrefs.GetString("keyAnalyticsClientID");
			PlayerHost.Start("mobile", null, prefs);
			PlayerHost.Wait(3);
			Assert.Equal(id, PlayerPrefs.GetString("keyAnalyticsClientID"));

			StringWriter output = Game.CaptureOutput();
			foreach (string button in new[] { "ButtonOptions", "ButtonClear", "ButtonAccept" }) {
				PlayerHost.Press(button);
				PlayerHost.Wait(1);
			}

			string renewed = PlayerPrefs.GetString("keyAnalyticsClientID");
			Assert.NotEqual(id, renewed);
			Assert.Equal(1, Count(output, "cid=\"" + renewed + "\" app=\" 1.2.1\" screen=\"Init\""));
		}
	}

	[Fact]
	public void AllNetworksAndAllStarsSetTheirTrophiesOnce ()
	{
		using (new ConfigServer()) {
			PlayerHost.Start("mobile", null, Game.NewPrefs("keyLevelsComplete", "0,10,11,12,20,21,30,31,40,41,50,51,60,61,70", "keyObjectives", "1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16"));
			StringWriter output = Game.CaptureOutput();
			LevelVO last = DataController.GetLevelForID(71);
			ResultsVO result = new ResultsVO(last, true, last.objectives);
			PlayerController.CompleteLevel(result);

			Assert.True(result.trophyNetworks && result.trophyStars);
			Assert.True(AchievementController.HasTrophyNetworks && AchievementController.HasTrophyStars);
			Assert.Equal(1, Count(output, "category=\"Objective\" action=\"Complete\" label=\"18\""));
			Assert.Equal(1, Count(output, "category=\"World\" action=\"Complete\" label=\"7\""));

			result = new ResultsVO(last, true, last.objectives);
			PlayerController.CompleteLevel(result);
			Assert.False(result.trophyNetworks || result.trophyStars);
			Assert.Equal(1, Count(output, "category=\"Achievement\" action=\"Complete\" label=\"All Networks\""));
			Assert.Equal(1, Count(output, "category=\"Achievement\" action=\"Complete\" label=\"All Stars\""));
		}
	}

	[Fact]
	public void KongregateGetsThePlayersStats ()
	{
		StringWriter output = Game.CaptureOutput();
		Game.StartReturning("0,10,11,12,20", "web", "http://www.example.com/game.html");
		Assert.Equal(0, Count(output, "[External"));

		PlayerHost.Start("web", "http://www.kongregate.com/games/maker/transmission", Game.NewPrefs("keyLevelsComplete", "0,10,11,12,20", "keyObjectives", "3,4,5"));
		PlayerHost.Wait(3);
		Assert.Equal(1, Count(output, "kongregateUnitySupport.initAPI('KongregateAPI', 'OnKongregateAPILoaded')"));
		Assert.Equal(0, Count(output, "[ExternalCall]"));

		PlayerHost.Send("KongregateAPI", "OnKongregateAPILoaded", "{\"user_id\":1}");
		Assert.True(KongregateAPI.instance.IsConnected);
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

			Assert.Contains("Social: Failed to connect", output.ToString());
			Assert.False(Social.localUser.authenticated);
			Assert.Equal("Title", controller.currentLocation.viewName);
		}
	}
}
