/*
 * Checks the options, help and settings overlays by pressing buttons and keys from the title, then
 * reading prefs and controller flags. Clearing data is confirmed through a cancelled then an
 * accepted clear, and the renewed analytics client id is found in the captured output. Help and
 * settings also check per-platform swipes, the remembered help page, and the hold time that opens
 * Settings.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void OptionsToggleMusicAndClearDataResetsProgressTrophiesAndClientIdAfterConfirming ()
	{
		using (new ConfigServer()) {
			ApplicationController controller = Game.StartReturning("0,10,11");
			string id = PlayerPrefs.GetString("keyAnalyticsClientID");
			// The all-stars trophy is set by hand so that clearing it can be seen.
			PlayerPrefs.SetInt(AchievementController.kAchievement_AllStars, 1);
			PlayerHost.Press("ButtonOptions");
			PlayerHost.Wait(1);

			// The first press turns music off in the prefs and the second turns it back on.
			PlayerHost.Press("ButtonMusic");
			Assert.Equal(0, PlayerPrefs.GetInt("keyAudioMusic"));
			PlayerHost.Press("ButtonMusic");
			Assert.True(AudioController.IsMusicEnabled);

			// Cancelling the clear keeps progress: the three levels still count.
			PlayerHost.Press("ButtonClear");
			PlayerHost.Press("ButtonCancel");
			PlayerHost.Press("ButtonClose");
			PlayerHost.Wait(1);
			Assert.Equal(3, PlayerController.GetLevelCompleteCount());

			// Output is captured only now, so the one Init hit counted is the one sent after the
			// clear.
			StringWriter output = Game.CaptureOutput();
			PlayerHost.Press("ButtonOptions");
			PlayerHost.Wait(1);
			PlayerHost.Press("ButtonClear");
			PlayerHost.Press("ButtonAccept");
			PlayerHost.Wait(3);

			// The accepted clear empties progress and trophies, restarts at level 0, and sends
			// Init under a new client id.
			Assert.Equal(0, PlayerController.GetLevelCompleteCount());
			Assert.Equal("", PlayerPrefs.GetString("keyLevelsComplete"));
			Assert.False(AchievementController.HasTrophyStars);
			Assert.Equal("Level", controller.currentLocation.viewName);
			Assert.Equal(0, Game.Engine().level.id);
			string renewed = PlayerPrefs.GetString("keyAnalyticsClientID");
			Assert.NotEqual(id, renewed);
			Assert.Single(Regex.Matches(output.ToString(), Regex.Escape("cid=\"" + renewed + "\" app=\" 1.2.1\" screen=\"Init\"")));
		}
	}

	[Fact]
	public void HelpPagesWithPrevNextSwipesOnMobileOnlyAndRemembersThePage ()
	{
		// Each platform restarts the game; help opens on page 0 with no Prev button.
		foreach (string platform in new[] { "web", "mobile" }) {
			ApplicationController controller = Game.StartReturning("0", platform);
			PlayerHost.Press("ButtonOptions");
			PlayerHost.Wait(1);
			PlayerHost.Press("ButtonHelp");
			PlayerHost.Wait(1.5f);
			Assert.Equal("Help", controller.showingOverlays[0].viewName);
			Assert.Equal(0, PlayerPrefs.GetInt("keyHelpPage"));
			Assert.DoesNotContain("ButtonPrev", PlayerHost.Show());

			PlayerHost.Drag(700, 384, 300, 384);
			PlayerHost.Wait(0.5f);
			// Only mobile turns the page on a swipe.
			Assert.Equal(platform == "mobile" ? 1 : 0, PlayerPrefs.GetInt("keyHelpPage"));
		}

		// After the loop the game is on mobile. Five Next presses stop at page 3, the last, which
		// has no Next.
		PlayerHost.Press("ButtonNetworks");
		for (int i = 0; i < 5; i++) {
			PlayerHost.Press("ButtonNext");
			PlayerHost.Wait(0.5f);
		}
		Assert.Equal(3, PlayerPrefs.GetInt("keyHelpPage"));
		Assert.DoesNotContain("ButtonNext", PlayerHost.Show());
		PlayerHost.Press("ButtonPrev");
		PlayerHost.Wait(0.5f);
		PlayerHost.Press("ButtonClose");
		PlayerHost.Wait(1);

		// About and reopening Help keep the group and the page, 2 after the Prev press.
		PlayerHost.Press("ButtonAbout");
		PlayerHost.Wait(1);
		PlayerHost.Press("ButtonClose");
		PlayerHost.Wait(1);
		PlayerHost.Press("ButtonOptions");
		PlayerHost.Wait(1);
		PlayerHost.Press("ButtonHelp");
		PlayerHost.Wait(1.5f);
		Assert.Equal("NETWORKS", PlayerPrefs.GetString("keyHelpGroup"));
		Assert.Equal(2, PlayerPrefs.GetInt("keyHelpPage"));
		Assert.Contains("EARNING STARS", PlayerHost.Show());
	}

	[Fact]
	public void SettingsOpensAfterTheLongHoldAndUnlocks ()
	{
		ApplicationController controller = Game.StartReturning("0");
		// A 3-second hold in the corner does not open Settings; a 5.5-second hold followed by a
		// tap does.
		PlayerHost.Down(20, 750);
		PlayerHost.Wait(3);
		PlayerHost.Up();
		PlayerHost.Tap(20, 750);
		PlayerHost.Wait(1);
		Assert.Empty(controller.showingOverlays);

		PlayerHost.Down(20, 750);
		PlayerHost.Wait(5.5f);
		PlayerHost.Up();
		PlayerHost.Tap(20, 750);
		PlayerHost.Wait(1);
		Assert.Equal("Settings", controller.showingOverlays[0].viewName);

		WorldVO cellular = DataController.GetWorldForID(6);
		WorldVO advanced = DataController.GetWorldForID(7);
		// Unlock Cell opens world 6 but not 7, writing completed levels that include 10.
		PlayerHost.Press("ButtonUnlockCell");
		Assert.True(PlayerController.IsWorldUnlocked(cellular));
		Assert.False(PlayerController.IsWorldUnlocked(advanced));
		Assert.Contains("10", PlayerPrefs.GetString("keyLevelsComplete"));

		PlayerHost.Press("ButtonUnlockAll");
		Assert.True(PlayerController.IsWorldUnlocked(advanced));

		// Each button toggles its tracking flag, so a second Analytics press turns it back on.
		PlayerHost.Press("ButtonAnalytics");
		PlayerHost.Press("ButtonSessions");
		Assert.False(AnalyticsController.analyticsTrackingEnabled);
		Assert.False(AnalyticsController.sessionTrackingEnabled);
		PlayerHost.Press("ButtonAnalytics");
		Assert.True(AnalyticsController.analyticsTrackingEnabled);
	}
}
