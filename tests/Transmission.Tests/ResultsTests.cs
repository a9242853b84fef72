using System.Linq;
using UnityEngine;
using Xunit;

public class ResultsTests
{
	/// Level 10: Transmitter #0 (3 packets) to Receiver #1 (1) and Receiver #2 (2); two signals meet its objective
	private static void PlayLevel10 ()
	{
		Game.DismissTutorial();
		PlayerHost.Drag(131, 384, 817, 574);
		PlayerHost.Wait(1);
		PlayerHost.Drag(131, 384, 817, 194);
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

	private static ResultsVO Complete (int id, params int[] objectives)
	{
		LevelVO level = DataController.GetLevelForID(id);
		ResultsVO result = new ResultsVO(level, true, level.objectives.Where(o => objectives.Contains(o.id)).ToArray());
		PlayerController.CompleteLevel(result);
		return result;
	}

	[Fact]
	public void CompletingALevelShowsTheResultAndAwardsItsStarsOnce ()
	{
		Game.StartReturning();
		PlayerHost.controller.RequestLocation("Level", DataController.GetLevelForID(10));
		PlayerHost.Wait(2);
		PlayLevel10();

		Assert.Contains("\"NETWORK COMPLETE\"", PlayerHost.Show());
		Assert.Contains("TextStars: \"00/33\"", PlayerHost.Show());
		PlayerHost.Wait(1.2f);
		Assert.Contains("TextStars: \"01/33\"", PlayerHost.Show());
		PlayerHost.Wait(1);
		Assert.Contains("TextStars: \"02/33\"", PlayerHost.Show());
		Assert.Equal("0,10", PlayerPrefs.GetString("keyLevelsComplete"));
		Assert.Equal("1", PlayerPrefs.GetString("keyObjectives"));
		Assert.DoesNotContain("ButtonClose", PlayerHost.Show());
		PlayerHost.Tap(20, 20);
		Assert.True(PlayerHost.controller.IsOverlayShowing("ResultsWeb"));

		PressResults("ButtonReplay");
		PlayerHost.Wait(2);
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
	public void CompleteLevelCountsStarsAndWhatItUnlocked ()
	{
		Game.StartReturning();

		ResultsVO first = Complete(10, 1);
		ResultsVO again = Complete(10, 1);
		ResultsVO other = Complete(11);

		Assert.Equal(new[] { 0, 2, 2, 2, 2, 3 }, new[] { first.starsPrevious, first.stars, again.starsPrevious, again.stars, other.starsPrevious, other.stars });
		Assert.Equal(2, first.unlockedWorld.id);
		Assert.Equal(new[] { 11, 12 }, first.unlockedLevels.Select(l => l.id));
		Assert.False(first.wasComplete);
		Assert.Null(again.unlockedWorld);
		Assert.Empty(again.unlockedLevels);
		Assert.True(again.wasComplete);
		Assert.Equal("0,10,11", PlayerPrefs.GetString("keyLevelsComplete"));
		Assert.Equal("1", PlayerPrefs.GetString("keyObjectives"));
	}

	[Fact]
	public void TrophiesAreWonByTheLastNetworkAndTheLastStar ()
	{
		PlayerHost.Start("mobile", null, Game.NewPrefs("keyLevelsComplete", "0,11,12,20,21,30,31,40,41,50,51,60,61,70,71", "keyObjectives", "2,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,18"));
		PlayerHost.Wait(3);

		ResultsVO networks = Complete(10);
		Assert.True(networks.trophyNetworks && AchievementController.HasTrophyNetworks);
		Assert.False(networks.trophyStars || AchievementController.HasTrophyStars);
		PlayerHost.controller.RequestOverlayOpen("LevelComplete");
		PlayerHost.Wait(1.5f);
		Assert.Contains("\"YOU HAVE 1 STAR\n LEFT TO EARN\"", PlayerHost.Show());
		PlayerHost.Press("ButtonContinue");
		PlayerHost.Wait(1);
		Assert.False(PlayerHost.controller.IsOverlayShowing("LevelComplete"));

		ResultsVO stars = Complete(10, 1);
		Assert.True(stars.trophyStars && AchievementController.HasTrophyStars);
		Assert.False(stars.trophyNetworks);
		PlayerHost.controller.RequestOverlayOpen("GameComplete");
		PlayerHost.Wait(1.5f);
		Assert.DoesNotContain("LEFT TO EARN", PlayerHost.Show());
		Assert.Contains("ButtonContinue", PlayerHost.Show());
	}

	[Fact]
	public void HudMenuShowsTheLevelInfo ()
	{
		PlayerHost.Start("mobile", null, Game.NewPrefs("keyLevelsComplete", "0,10", "keyObjectives", "1"));
		PlayerHost.Wait(3);
		PlayerHost.controller.RequestLocation("Level", DataController.GetLevelForID(11));
		PlayerHost.Wait(2);

		PlayerHost.Press("ButtonMenu");
		PlayerHost.Wait(1);
		string show = PlayerHost.Show();
		Assert.Contains("\"NETWORK 2\"", show);
		Assert.Contains("\"Do not cross any signals\"", show);
		Assert.Contains("ButtonClose", show);
		Assert.False(PlayerHost.controller.IsOverlayShowing("Stars"));
		Assert.Empty(Object.FindObjectsOfType<ComponentStar>());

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
		Assert.Equal(2, Object.FindObjectsOfType<ComponentStar>().Length);
		PressResults("ButtonHelp");
		PlayerHost.Wait(1);
		Assert.Equal("Help", string.Join(",", PlayerHost.controller.showingOverlays.Select(o => o.viewName).Where(n => n != "GameGUI")));
	}
}
