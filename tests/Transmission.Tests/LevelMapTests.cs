/*
 * Drives the level map through the Player host. OpenMap starts a player with the given prefs and
 * opens the map; world 1's shape is marked seen by default. ReturnFromResult plays a level from
 * its button and escapes back to the map, and the tests then read button sprites, scroll position,
 * trophies and saved prefs. Progress rewrites the progress prefs and reloads PlayerController, so
 * the unlock rules are checked without playing. Analytics and overlay text are read from the
 * captured console output and PlayerHost.Show.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// The level map (ViewLevelSelect): its worlds, scrolling, unlock rules, world shapes and what it plays after a result.
public class LevelMapTests
{
	/*****************************************************************************************************/
	// playing the map

	[Fact]
	public void MapShowsEachWorldAndGoesHome ()
	{
		ViewLevelSelect map = OpenMap("mobile", "keyLevelsComplete", "0");

		ComponentLevelSet[] sets = map.GetComponentsInChildren<ComponentLevelSet>(true);
		// One ComponentLevelSet per world, inactive ones included, and their titles must come in
		// this order.
		Assert.Equal(new[] { "Telegraph", "Telephone", "Computer", "Broadcast", "Satellite", "Cellular", "Advanced" }, sets.Select(s => s.transform.FindChild("ContainerTitle/TextWorld").GetComponent<tk2dTextMesh>().text));
		// World 2's lock asks for 2 stars.
		Assert.Equal(2, sets[1].GetComponentsInChildren<ComponentLock>(true).Single().stars);
		Assert.Equal("1", Game.LevelButton(10).transform.FindChild("TextNumber").GetComponent<tk2dTextMesh>().text);
		// Level 10 is labelled 1 and shows the no-star sprite, while level 11 shows locked.
		Assert.Equal("LvlBtn_Telegraph_2_0", Sprite(Game.LevelButton(10)));
		Assert.Equal("LvlBtn_Telegraph_2_locked", Sprite(Game.LevelButton(11)));

		PlayerHost.Press("ButtonHome");
		PlayerHost.Wait(3);
		Assert.Equal("Title", PlayerHost.controller.currentLocation.viewName);

		PlayerHost.Press("ButtonPuzzles");
		PlayerHost.Wait(4);
		PlayerHost.Press("ButtonOptions");
		PlayerHost.Wait(1);
		// The first escape closes only the Options overlay, leaving the map; the second goes back
		// to the title.
		PlayerHost.Key("escape");
		PlayerHost.Wait(1);
		Assert.False(PlayerHost.controller.IsOverlayShowing("Options"));
		Assert.Equal("LevelSelect", PlayerHost.controller.currentLocation.viewName);
		PlayerHost.Key("escape");
		PlayerHost.Wait(3);
		Assert.Equal("Title", PlayerHost.controller.currentLocation.viewName);
	}

	[Fact]
	public void DragsFlicksAndTheWebScrollbarMoveTheMapWithinItsEnds ()
	{
		ViewLevelSelect map = OpenMap("web", "keyLevelsComplete", "0");

		// On the web, a drag at y 40 works the scrollbar. Taking it right carries the map to its
		// far end, -scrollMax, and a map drag further that way stays clamped there.
		PlayerHost.Drag(100, 40, 1000, 40);
		PlayerHost.Wait(2);
		Assert.Equal(-map.scrollMax, map.containerPosition.x, 1);
		PlayerHost.Drag(900, 400, 100, 400);
		PlayerHost.Wait(2);
		Assert.Equal(-map.scrollMax, map.containerPosition.x, 1);
		PlayerHost.Drag(100, 400, 900, 400);
		PlayerHost.Wait(2);
		// A drag back of 800 leaves the map more than 800 from its far end, further than the
		// drag's own length.
		Assert.True(map.containerPosition.x > 800 - map.scrollMax);

		PlayerHost.Drag(1000, 40, 62, 40);
		PlayerHost.Wait(2);
		// The scrollbar drag back to the left puts the map at scrollMin, and a map drag past it
		// stays clamped.
		Assert.Equal(map.scrollMin, map.containerPosition.x, 1);
		PlayerHost.Drag(100, 400, 900, 400);
		PlayerHost.Wait(2);
		Assert.Equal(map.scrollMin, map.containerPosition.x, 1);
	}

	[Fact]
	public void LockedLevelDoesNothingAndUnlockedOneStarts ()
	{
		OpenMap("mobile", "keyLevelsComplete", "0");

		// Press returns false because the locked button takes no press; the unlocked one starts
		// level 10 after the wait.
		Assert.False(Game.Press(Game.LevelButton(11)));
		Assert.True(Game.Press(Game.LevelButton(10)));
		PlayerHost.Wait(4);
		Assert.Equal(10, Game.Engine().level.id);
	}

	[Fact]
	public void ShapeIsShownAndSavedBeforeItsWorldsFirstLevel ()
	{
		OpenMap("web", "keyLevelsComplete", "0,10,11");
		// World 2's first level stays disabled until its shape has been seen.
		Assert.False(Game.LevelButton(20).button.enabled);

		// On the web the info button opens ShapeWeb and appends shape 2 to keyShapes; Continue
		// then starts level 20.
		Game.Press(InfoButton(2));
		PlayerHost.Wait(3);
		ViewShape shape = (ViewShape)PlayerHost.controller.currentLocation;
		Assert.Equal("ShapeWeb", shape.viewName);
		Assert.Equal(CopyController.GetCopy("shapeStarTitle"), shape.transform.FindChild("ContainerContent/TextTitle").GetComponent<tk2dTextMesh>().text);
		Assert.Contains("star network", shape.transform.FindChild("ContainerContent/TextDescription").GetComponent<tk2dTextMesh>().text);
		Assert.Equal("1,2", PlayerPrefs.GetString("keyShapes"));
		PlayerHost.Press("ButtonContinue");
		PlayerHost.Wait(4);
		Assert.Equal(20, Game.Engine().level.id);

		// On mobile the shape view is ShapeMobile; leaving it with escape still marks it seen,
		// enabling level 20.
		OpenMap("mobile", "keyLevelsComplete", "0,10,11");
		Game.Press(InfoButton(2));
		PlayerHost.Wait(3);
		Assert.Equal("ShapeMobile", PlayerHost.controller.currentLocation.viewName);
		PlayerHost.Key("escape");
		PlayerHost.Wait(4);
		Assert.Equal("LevelSelect", PlayerHost.controller.currentLocation.viewName);
		Assert.True(Game.LevelButton(20).button.enabled);
	}

	[Fact]
	public void ResultPlaysTheNewlyUnlockedWorldAndLevels ()
	{
		OpenMap("mobile", "keyLevelsComplete", "0");

		// two signals: the first star, and with it world 2
		ReturnFromResult(10, 1, 0, 1, 0, 2);
		// Right after returning, the unlock has not played: level 11 still shows locked and world
		// 2's info button is hidden.
		Assert.Equal("LvlBtn_Telegraph_2_locked", Sprite(Game.LevelButton(11)));
		Assert.False(InfoButton(2).gameObject.activeSelf);

		// Within the 8 seconds the unlock plays, opening levels 11 and 12, world 2's info button
		// and its title.
		PlayerHost.Wait(8);
		Assert.Equal("LvlBtn_Telegraph_2_0", Sprite(Game.LevelButton(11)));
		Assert.Equal("LvlBtn_Telegraph_3_0", Sprite(Game.LevelButton(12)));
		Assert.True(InfoButton(2).gameObject.activeSelf);
		Assert.True(InfoButton(2).transform.parent.parent.FindChild("ContainerTitle/TextWorld").gameObject.activeSelf);
	}

	[Fact]
	public void TrophiesAreWonByTheLastNetworkAndTheLastStar ()
	{
		// The config server puts the game online, so the analytics hits reach the captured output.
		using (new ConfigServer()) {
			// every network and star but level 2 and its objective
			OpenMap("mobile", "keyLevelsComplete", "0,10,12,20,21,30,31,40,41,50,51,60,61,70,71", "keyObjectives", "1,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,18", "keyShapes", "1,2,3,6");
			StringWriter output = Game.CaptureOutput();

			// the last network, its signals crossed: the networks trophy unlocks, one star is left
			ViewLevelSelect map = ReturnFromResult(11, 8, 1, 2, 0, 3);
			Assert.True(AchievementController.HasTrophyNetworks);
			Assert.False(AchievementController.HasTrophyStars);
			Assert.True(PlayerHost.controller.IsOverlayShowing("LevelComplete"));
			// The overlay text reports the single star still to earn.
			Assert.Contains("\"YOU HAVE 1 STAR\n LEFT TO EARN\"", PlayerHost.Show());
			Assert.True(GameObject.Find("ContainerTrophies").transform.FindChild("TrophyNetworks/Normal").gameObject.activeSelf);

			// an owned trophy opens its overlay
			PlayerHost.Key("escape");
			PlayerHost.Wait(2);
			Assert.False(PlayerHost.controller.IsOverlayShowing("LevelComplete"));
			// Tapping the Networks label of the trophy panel reopens the LevelComplete overlay for
			// an owned trophy.
			Vector3 label = Camera.main.WorldToScreenPoint(map.GetComponentInChildren<ComponentTrophyPanel>().transform.FindChild("TextNetworks").position);
			PlayerHost.Tap(label.x, label.y);
			PlayerHost.Wait(1);
			Assert.True(PlayerHost.controller.IsOverlayShowing("LevelComplete"));
			PlayerHost.Key("escape");
			PlayerHost.Wait(2);

			// back to the map's start, and again without crossing: the last star
			PlayerHost.Press("ButtonHome");
			PlayerHost.Wait(3);
			PlayerHost.Press("ButtonPuzzles");
			PlayerHost.Wait(3);
			// This time the drags 1→3, 0→2, 0→3 do not cross, which earns the last star and the
			// GameComplete overlay.
			ReturnFromResult(11, 8, 1, 3, 0, 2, 0, 3);
			Assert.True(AchievementController.HasTrophyStars);
			Assert.True(PlayerHost.controller.IsOverlayShowing("GameComplete"));
			Assert.DoesNotContain("LEFT TO EARN", PlayerHost.Show());
			// Each hit must appear exactly once in output captured across both results, so
			// replaying the level does not resend them.
			foreach (string hit in new[] { "\"Objective\" action=\"Complete\" label=\"2\"", "\"World\" action=\"Complete\" label=\"1\"", "label=\"All Networks\"", "label=\"All Stars\"" }) {
				Assert.Single(Regex.Matches(output.ToString(), Regex.Escape(hit)));
			}
		}
	}

	/*****************************************************************************************************/
	// rules

	[Fact]
	public void LevelsOpenAfterAnyPreviousAndWorldsAtTheirStarsOrByCheat ()
	{
		// Only level 0 is done, so level 10 is open and 11 is not.
		Game.StartReturning("0");
		LevelVO level11 = DataController.GetLevelForID(11);
		WorldVO world2 = DataController.GetWorldForID(2);
		Assert.True(PlayerController.IsLevelUnlocked(DataController.GetLevelForID(10)));
		Assert.False(PlayerController.IsLevelUnlocked(level11));

		// Completing 10 opens 11, but with no stars world 2 and its level 20 stay shut.
		Progress("0,10", "");
		Assert.True(PlayerController.IsLevelUnlocked(level11));
		Assert.False(PlayerController.IsWorldUnlocked(world2));
		Assert.False(PlayerController.IsLevelUnlocked(DataController.GetLevelForID(20)));

		// One objective, one star, opens world 2 and its first level 20, but not 21.
		Progress("0,10", "1");
		Assert.True(PlayerController.IsWorldUnlocked(world2));
		Assert.True(PlayerController.IsLevelUnlocked(DataController.GetLevelForID(20)));
		Assert.False(PlayerController.IsLevelUnlocked(DataController.GetLevelForID(21)));

		// The cheat pref works without reloading: world 7, level 71 and shape 6 all count as open
		// or seen.
		PlayerPrefs.SetInt("keyCheatUnlockAll", 1);
		Assert.True(PlayerController.IsWorldUnlocked(DataController.GetWorldForID(7)));
		Assert.True(PlayerController.IsLevelUnlocked(DataController.GetLevelForID(71)));
		Assert.True(PlayerController.HasSeenShape(6));
	}

	[Fact]
	public void AfterAResultTheMapMovesToTheNextLevelToPlay ()
	{
		// world 1 still has level 3 to play: the map stays in world 1
		OpenMap("mobile", "keyLevelsComplete", "0,10", "keyObjectives", "1");
		// The map centres on level 12, the next level to play, clamped within its ends.
		ViewLevelSelect map = ReturnFromResult(11, 4, 1, 3, 0, 2, 0, 3);
		Assert.Equal(ScrollTo(map, Game.LevelButton(12)), map.containerPosition.x, 1);

		// world 1 done: on to the start of world 2
		OpenMap("mobile", "keyLevelsComplete", "0,10,12");
		map = ReturnFromResult(11, 4, 1, 3, 0, 2, 0, 3);
		Assert.Equal(ScrollTo(map, InfoButton(2)), map.containerPosition.x, 1);
	}

	/*****************************************************************************************************/
	// helpers

	static ViewLevelSelect OpenMap (string platform, params string[] prefs)
	{
		// The first world's shape is seen (as after its first level), unless the prefs say otherwise
		PlayerHost.Start(platform, null, Game.NewPrefs(new[] { "keyShapes", "1" }.Concat(prefs).ToArray()));
		PlayerHost.Wait(1.5f);
		PlayerHost.Press("ButtonPuzzles");
		PlayerHost.Wait(3);
		return (ViewLevelSelect)PlayerHost.controller.currentLocation;
	}

	/// Plays the level from the map with the drags given (from, to, from, to...) and comes back with its result, as the results' Next does
	static ViewLevelSelect ReturnFromResult (int levelID, float wait, params int[] drags)
	{
		Game.Press(Game.LevelButton(levelID));
		PlayerHost.Wait(3);
		// Drags come in pairs (from, to); the tutorial is checked before each, as a drag may bring
		// one up.
		for (int i = 0; i < drags.Length; i += 2) {
			Game.DismissTutorial();
			Game.Drag(drags[i], drags[i + 1]);
		}
		PlayerHost.Wait(3);
		// Escape from the result returns to the map; the wait gives its animations time before the
		// view is read.
		PlayerHost.Key("escape");
		PlayerHost.Wait(wait);
		return (ViewLevelSelect)PlayerHost.controller.currentLocation;
	}

	static void Progress (string completed, string objectives)
	{
		PlayerPrefs.SetString("keyLevelsComplete", completed);
		PlayerPrefs.SetString("keyObjectives", objectives);
		// Load rereads the rewritten prefs, so the following checks see the new progress.
		PlayerController.Load();
	}

	static ComponentLevelButtonFlat InfoButton (int worldID)
	{
		// Single throws unless the world has exactly one shape button, inactive ones included.
		return PlayerHost.controller.currentLocation.GetComponentsInChildren<ComponentLevelButtonFlat>(true).Single(b => b.IsShape && b.world.id == worldID);
	}

	static string Sprite (ComponentLevelButtonFlat button)
	{
		// The sprite name tells the button's state, such as a star count or locked.
		return button.transform.FindChild("Sprite").GetComponent<tk2dSprite>().CurrentSprite.name;
	}

	/// Where the map scrolls to bring the button to the centre, within its ends
	static float ScrollTo (ViewLevelSelect map, Component button)
	{
		// The button's x in the scrolled container, negated, is where the map must sit. It is
		// clamped between -scrollMax and scrollMin and rounded, so a button at 300 gives -300 when
		// that lies within the ends.
		float px = map.transform.FindChild("ContainerLevelSets").InverseTransformPoint(button.transform.position).x;
		return Mathf.Round(Mathf.Clamp(-px, -map.scrollMax, map.scrollMin));
	}
}
