/*
 * Starts the player as a returning or new player, on mobile or web, and checks what startup
 * yields. This includes the title's start or continue button, the config server's banner, store
 * buttons and blocked hosts, and retries when no server answers. It also checks escape handling,
 * resizing, the loaded world and level data, the level structure kept for a player, and saved
 * progress after a restart with the same prefs file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class StartupTests
{
	[Fact]
	public void ReturningPlayerReachesTitle ()
	{
		ApplicationController controller = Game.StartReturning();

		Assert.Equal("Title", controller.currentLocation.viewName);
		// With only the intro done, the title's button shows the start sprite; once level 10 is
		// done too, it shows continue.
		Assert.Contains("ButtonPuzzles \"\" sprite=BtnStart", PlayerHost.Show());

		PlayerHost.Start("mobile", null, Game.NewPrefs("keyLevelsComplete", "0,10", "keyShapes", "1"));
		PlayerHost.Wait(3);
		Assert.Contains("ButtonPuzzles \"\" sprite=BtnContinue", PlayerHost.Show());
	}

	[Fact]
	public void WebTitleShowsTheConfigsBannerAndStoreButtons ()
	{
		// The config server is used only within this block.
		using (new ConfigServer()) {
			StringWriter output = Game.CaptureOutput();
			Game.StartReturning("0", "web", "http://www.example.com/game.html");

			Assert.Contains("CornerBanner \"NEW NETWORKS TO SOLVE\"", PlayerHost.Show());
			// Pressing the banner and the store button opens their addresses, which appear in the
			// captured output.
			PlayerHost.Press("CornerBanner");
			Assert.Contains("[OpenURL] http://www.partner-exhibit.example/informationage", output.ToString());
			PlayerHost.Press("ButtonGooglePlay");
			Assert.Contains("http://play.google.com/store/apps/details?id=GOOGLE_PLAY_APP_ID", output.ToString());
			Assert.Contains("ButtonAppStore", PlayerHost.Show());

			// On mobile the banner stays, but neither store button shows.
			Game.StartReturning();
			string mobile = PlayerHost.Show();
			Assert.Contains("CornerBanner", mobile);
			Assert.DoesNotContain("ButtonAppStore", mobile);
			Assert.DoesNotContain("ButtonGooglePlay", mobile);
		}
	}

	[Fact]
	public void ConfigBlacklistKeepsItsHostsAtStartup ()
	{
		using (new ConfigServer()) {
			StringWriter output = Game.CaptureOutput();
			// A blacklisted host keeps the player at Startup and logs the block, while another
			// host reaches the title.
			ApplicationController controller = Game.StartReturning("0", "web", "http://badhost.example/game.html");

			Assert.Equal("Startup", controller.currentLocation.viewName);
			Assert.Contains("Domain blocked badhost.example", output.ToString());

			controller = Game.StartReturning("0", "web", "http://goodhost.example/game.html");
			Assert.Equal("Title", controller.currentLocation.viewName);
		}
	}

	[Fact]
	public void WithoutConfigServerTheTitleComesAndRetries ()
	{
		StringWriter output = Game.CaptureOutput();
		// With no server the title still comes and the config stays unloaded. The failure is
		// logged twice: once for the first try and once for the retry.
		ApplicationController controller = Game.StartReturning("0", "web", "http://www.example.com/game.html");

		Assert.Equal("Title", controller.currentLocation.viewName);
		Assert.False(ApplicationController.IsConfigLoaded);
		Assert.Equal(2, Regex.Matches(output.ToString(), "Config not loaded").Count);
	}

	[Fact]
	public void EscapeClosesTheOverlayThenQuits ()
	{
		ApplicationController controller = Game.StartReturning();
		PlayerHost.Press("ButtonAbout");
		PlayerHost.Wait(1);

		// The first escape closes the overlay without quitting; only a second escape, with no
		// overlay left, asks to quit.
		PlayerHost.Key("escape");
		Assert.False(StandIn.QuitRequested);
		PlayerHost.Wait(1);
		Assert.Empty(controller.showingOverlays);

		PlayerHost.Key("escape");
		Assert.True(StandIn.QuitRequested);
	}

	[Fact]
	public void ResizeMovesTheLevelToTheNewScreen ()
	{
		PlayerHost.Start("mobile", null, Game.NewPrefs());
		PlayerHost.Wait(2);
		int raised = 0;
		// The handler is removed after the resize so the static event doesn't keep counting during
		// other tests.
		ApplicationController.ApplicationControllerEvent count = sender => raised++;
		ApplicationController.EventResolutionChanged += count;
		string before = PlayerHost.Show().Split('\n').First(line => line.Contains("Receiver #1"));

		PlayerHost.Resize(800, 600);
		PlayerHost.Wait(0.5f);
		ApplicationController.EventResolutionChanged -= count;

		Assert.Equal(1, raised);
		// An orthographic size is half the view's height, so 600 / 2 = 300. Receiver #1's shown
		// line changes as the level moves to the new screen.
		Assert.Equal(300, Camera.main.orthographicSize);
		Assert.NotEqual(before, PlayerHost.Show().Split('\n').First(line => line.Contains("Receiver #1")));
	}

	[Fact]
	public void DataHoldsTheWorldsLevelsLinksAndStars ()
	{
		Game.StartReturning();

		// The data holds 8 worlds and 16 levels. World 1 holds levels 10, 11 and 12, level 10
		// leads to 11 and 12, and level 20 has no previous level.
		Assert.Equal(8, DataController.GetNumOfWorlds());
		Assert.Equal(16, DataController.GetNumOfLevels());
		Assert.Equal("Advanced", DataController.GetWorldForID(7).name);
		Assert.Equal(new[] { 10, 11, 12 }, DataController.GetWorldForID(1).levels);
		Assert.Equal(new List<int> { 11, 12 }, DataController.GetLevelForID(10).GetNextLevels());
		Assert.Equal(new List<int> { 10 }, DataController.GetLevelForID(12).GetPrevLevels());
		Assert.Empty(DataController.GetLevelForID(20).GetPrevLevels());
		Assert.Equal(33, DataController.GetTotalStars());
	}

	[Fact]
	public void PlayerWhoCompletedLevel90KeepsTheStructureThatHoldsIt ()
	{
		Game.StartReturning("0,90");

		// Having finished level 90, the player keeps levelStructure2, in which world 7 is levels
		// 70, 71 and 90.
		Assert.Equal("levelStructure2", PlayerPrefs.GetString("keyLevelStructure"));
		Assert.Equal(new[] { 70, 71, 90 }, DataController.GetWorldForID(7).levels);
	}

	[Fact]
	public void SavedProgressComesBackAfterARestart ()
	{
		// level 3 with three signals, its transceiver emptied: the second objective only
		Game.OpenLevel(12);
		Game.Drag(0, 2);
		Game.Drag(2, 3);
		Game.Drag(1, 4);
		PlayerHost.Wait(3);
		// Marks shape 2 as seen so the restart can check that too.
		PlayerController.SeenShape(2);

		// Restarting from the prefs file alone must bring back the completion, the second
		// objective only, one play, the seen shape, the last level played and 2 stars.
		PlayerHost.Start("mobile", null, StandIn.PrefsFile);
		LevelVO level = DataController.GetLevelForID(12);
		Assert.True(PlayerController.IsLevelComplete(level));
		Assert.False(PlayerController.IsObjectiveComplete(level.objectives[0]));
		Assert.True(PlayerController.IsObjectiveComplete(level.objectives[1]));
		Assert.Equal(1, PlayerController.GetPlayCount(level));
		Assert.True(PlayerController.HasSeenShape(2));
		Assert.Equal(12, PlayerController.lastPlayed.id);
		Assert.Equal(2, PlayerController.GetStars());
	}
}
