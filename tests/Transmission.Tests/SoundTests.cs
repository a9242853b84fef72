/*
 * Follows the music and effects through Show's text: the title loop after the intro, and each
 * world's loop on the map and in a level. It also covers a level's effects and completion sound,
 * and the Music and FX options, whose settings outlive a restart with the same prefs file.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests
{
	[Fact]
	public void TitleLoopFollowsTheIntroAndTheMapPlaysItsWorldsLoops ()
	{
		PlayerHost.Start("mobile", null, Game.NewPrefs());
		PlayerHost.Wait(2);
		Game.Drag(0, 1);
		// During the intro only its click plays, with no background loop.
		Assert.Contains("intro-click", PlayerHost.Show());
		Assert.DoesNotContain("BGloop", Playing());

		PlayerHost.Wait(5);
		Assert.Contains("0 - title", Playing());

		PlayerHost.Press("ButtonPuzzles");
		PlayerHost.Wait(3);
		Assert.Contains("1 - telegraph", Playing());

		PlayerHost.Press("ButtonHome");
		PlayerHost.Wait(3);
		// Back home, the title loop is again the only source playing.
		Assert.Equal("playing: 0 - title 0.50", Playing());
	}

	[Fact]
	public void LevelPlaysItsWorldsLoopEffectsAndCompletionLoop ()
	{
		// A returning player who has finished levels 0, 10, 11, 12 and 20 opens level 21 from the
		// map.
		Game.StartReturning("0,10,11,12,20");
		PlayerHost.Press("ButtonPuzzles");
		PlayerHost.Wait(3);
		Game.Press(Game.LevelButton(21));
		PlayerHost.Wait(3);
		Assert.Contains("BGloop-phone", Playing());

		// Tapping element 2 is refused and plays the refusal sound.
		Game.Tap(2);
		Assert.Contains("negative-NONO", PlayerHost.Show());

		// These three drags finish level 21, and the 4 s wait lets the fill and completion sounds
		// start.
		Game.Drag(0, 2);
		Game.Drag(1, 3);
		Game.Drag(6, 7);
		PlayerHost.Wait(4);
		string sounds = PlayerHost.Show();
		foreach (string sound in new[] { "timbreD_", "signal-cable", "flow-telephone-", "fill-complete", "lv_comp" }) {
			Assert.Contains(sound, sounds);
		}
	}

	[Fact]
	public void MusicOffStopsTheLoopsAndKeepsThemOffAfterARestart ()
	{
		Game.StartReturning();
		PlayerHost.Press("ButtonOptions");
		PlayerHost.Wait(1);
		PlayerHost.Press("ButtonMusic");
		PlayerHost.Wait(1);
		Assert.DoesNotContain("0 - title", Playing());

		// Restarting with the same prefs file keeps music off, so nothing plays on the title.
		PlayerHost.Start("mobile", null, StandIn.PrefsFile);
		PlayerHost.Wait(3);
		Assert.Equal("playing: ", Playing());

		PlayerHost.Press("ButtonOptions");
		PlayerHost.Wait(1);
		PlayerHost.Press("ButtonMusic");
		Assert.Contains("0 - title", Playing());
	}

	[Fact]
	public void MusicBackOnInALevelResumesTheGameLoopWhereItRuns ()
	{
		Game.StartReturning("0,10,11,12,20");
		PlayerHost.Press("ButtonPuzzles");
		PlayerHost.Wait(3);
		// The level opens 0.75 s later: its loop starts a quarter of a second in (a blank clip lasts a second)
		while (MenuAudio.loopTime < 27.5f) {
			PlayerHost.Frames(1);
		}
		Game.Press(Game.LevelButton(21));
		PlayerHost.Wait(3);
		PlayerHost.Press("ButtonMenu");
		PlayerHost.Wait(1);
		PlayerHost.Press("ButtonMusic");
		PlayerHost.Press("ButtonMusic");
		// The game loop plays on the menu audio's Title source. After music goes off and on, its
		// position matches the shared loop time modulo the clip length within 0.05 s, so it
		// resumes in step instead of from the start.
		AudioSource loop = MenuAudio.instance.transform.FindChild("Title").GetComponent<AudioSource>();
		Assert.Contains("BGloop-phone", Playing());
		Assert.Equal(MenuAudio.loopTime % loop.clip.length, loop.time, 0.05f);
	}

	[Fact]
	public void FXOffSilencesTheEffectsButNotTheMusic ()
	{
		// The player has level 0 done and shape 1 seen; FX is turned off and the player restarts
		// with the saved prefs.
		PlayerHost.Start("mobile", null, Game.NewPrefs("keyLevelsComplete", "0", "keyShapes", "1"));
		PlayerHost.Wait(3);
		PlayerHost.Press("ButtonOptions");
		PlayerHost.Wait(1);
		PlayerHost.Press("ButtonFX");
		PlayerHost.Start("mobile", null, StandIn.PrefsFile);
		PlayerHost.Wait(3);
		PlayerHost.Press("ButtonPuzzles");
		PlayerHost.Wait(3);
		Game.Press(Game.LevelButton(10));
		PlayerHost.Wait(3);
		Assert.Contains("BGloop-telegraph", Playing());

		Game.Tap(1);
		Game.Drag(0, 1);
		PlayerHost.Wait(2);
		string shown = PlayerHost.Show();
		Assert.Contains("signal #0 -> #1", shown);
		// The signal is made but the sound list is empty, while the world loop keeps playing.
		Assert.Contains("sounds: \n", shown);
	}

	/// The sources playing aloud, as the Player shows them
	private static string Playing ()
	{
		// Takes the first line of Show that starts with "playing:"; First throws if there is none.
		return PlayerHost.Show().Split('\n').First(line => line.StartsWith("playing:"));
	}
}
