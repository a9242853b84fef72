/*
 * Plays level 10 to completion and checks the results overlay: its star counter, the saved
 * progress, blocked input, replay and escape. It also checks the same overlay opened from the HUD
 * menu as level info, with its sound toggles and help.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ResultsTests
{
	/// Level 10: Transmitter #0 (3 packets) to Receiver #1 (1) and Receiver #2 (2); two signals meet its objective
	private static void PlayLevel10 ()
	{
		Game.DismissTutorial();
		Game.Drag(0, 1);
		Game.Drag(0, 2);
		// Polls in 0.1 s steps for up to 10 s until the results overlay appears, so callers need
		// not know how long completion takes.
		for (int i = 0; i < 100 && !PlayerHost.controller.IsOverlayShowing("ResultsWeb"); i++) {
			PlayerHost.Wait(0.1f);
		}
	}

	/// A button of the results overlay (the HUD has buttons of the same names)
	private static void PressResults (string name)
	{
		Object.FindObjectOfType<OverlayResults>().transform.FindChild(name).GetComponent<tk2dButton>().SimulatePress();
		PlayerHost.Wait(0.5f);
	}

	[Fact]
	public void CompletingALevelShowsTheResultAndAwardsItsStarsOnce ()
	{
		Game.OpenLevel(10);
		PlayLevel10();

		Assert.Contains("\"NETWORK COMPLETE\"", PlayerHost.Show());
		// The counter starts at 00 of the 33 total and counts up one star per step: 01 after 1.2
		// s, then 02 after another second.
		Assert.Contains("TextStars: \"00/33\"", PlayerHost.Show());
		PlayerHost.Wait(1.2f);
		Assert.Contains("TextStars: \"01/33\"", PlayerHost.Show());
		PlayerHost.Wait(1);
		Assert.Contains("TextStars: \"02/33\"", PlayerHost.Show());
		// Level 10 is appended to the completed list after the intro's 0, and objective 1 is
		// stored.
		Assert.Equal("0,10", PlayerPrefs.GetString("keyLevelsComplete"));
		Assert.Equal("1", PlayerPrefs.GetString("keyObjectives"));
		// input stops
		Game.TapSignal(0, 1);
		Assert.Equal(2, Game.Engine().signals.Count);
		Assert.DoesNotContain("ButtonClose", PlayerHost.Show());
		PlayerHost.Tap(20, 20);
		Assert.True(PlayerHost.controller.IsOverlayShowing("ResultsWeb"));

		PressResults("ButtonReplay");
		PlayerHost.Wait(2);
		// A second win of the same level leaves the stars at 2, so they are awarded only once.
		PlayLevel10();
		PlayerHost.Wait(3);
		Assert.Contains("TextStars: \"02/33\"", PlayerHost.Show());
		Assert.Equal(2, PlayerController.GetStars());

		PlayerHost.Key("escape");
		PlayerHost.Wait(1);
		Assert.Equal("LevelSelect", PlayerHost.controller.currentLocation.viewName);
		Assert.False(PlayerHost.controller.IsOverlayShowing("ResultsWeb"));
	}

	[Fact]
	public void HudMenuShowsTheLevelInfo ()
	{
		// Prefs start with levels 0 and 10 and objective 1 already done.
		PlayerHost.Start("mobile", null, Game.NewPrefs("keyLevelsComplete", "0,10", "keyObjectives", "1"));
		PlayerHost.Wait(3);
		PlayerHost.controller.RequestLocation("Level", DataController.GetLevelForID(11));
		PlayerHost.Wait(2);

		// Opened from the HUD, the overlay shows the level's title and rule with a close button
		// and no stars.
		PlayerHost.Press("ButtonMenu");
		PlayerHost.Wait(1);
		string show = PlayerHost.Show();
		Assert.Contains("\"NETWORK 2\"", show);
		Assert.Contains("\"Do not cross any signals\"", show);
		Assert.Contains("ButtonClose", show);
		Assert.False(PlayerHost.controller.IsOverlayShowing("Stars"));
		Assert.Empty(Object.FindObjectsOfType<ComponentStar>());

		// Music toggled twice ends on; FX toggled once ends off.
		PressResults("ButtonMusic");
		PressResults("ButtonMusic");
		PressResults("ButtonFX");
		Assert.True(AudioController.IsMusicEnabled);
		Assert.False(AudioController.IsFXEnabled);

		PlayerHost.Tap(20, 20);
		PlayerHost.Wait(1);
		Assert.False(PlayerHost.controller.IsOverlayShowing("ResultsWeb"));

		PlayerHost.controller.RequestLocation("Level", DataController.GetLevelForID(10));
		PlayerHost.Wait(2);
		Game.DismissTutorial();
		PlayerHost.Press("ButtonMenu");
		PlayerHost.Wait(1);
		// Level 10's earned objective shows as 2 stars.
		Assert.Equal(2, Object.FindObjectsOfType<ComponentStar>().Length);
		PressResults("ButtonHelp");
		PlayerHost.Wait(1);
		// Help replaces the results overlay, and only the GameGUI overlay stays beside it.
		Assert.Equal("Help", string.Join(",", PlayerHost.controller.showingOverlays.Select(o => o.viewName).Where(n => n != "GameGUI")));
	}
}
