/*
 * Each test opens its level and reads tutorial state through the Shows and Locked helpers.
 * Tutorial displays hang under the game engine, and none remains after a level change. The signal
 * hint waits out an idle spell on mobile and web. The remove and information labels go after the
 * first removal or signal, overlay tutorials lock input until a tap or Continue, and the results
 * tutorial shows only once.
 */
using UnityEngine;
using Xunit;

/// The tutorials each level names, and the prompts after repeated invalid taps.
public class TutorialTests
{
	/// Whether a tutorial's child is active and not faded out (its text, else its sprite)
	private static bool Shows<T> (string child) where T : AbstractTutorialDisplay
	{
		// Passing true to GetComponentsInChildren includes inactive children, so a hidden child
		// still gives a mesh to read. The first text mesh wins, and a child with neither a text
		// mesh nor a sprite would throw.
		Transform t = Object.FindObjectOfType<T>().transform.FindChild(child);
		tk2dTextMesh[] texts = t.GetComponentsInChildren<tk2dTextMesh>(true);
		return t.gameObject.activeInHierarchy && (texts.Length > 0 ? texts[0].color.a : t.GetComponentsInChildren<tk2dSprite>(true)[0].color.a) > 0;
	}

	private static bool Locked
	{
		// Whether the game display refuses input.
		get { return Object.FindObjectOfType<GameDisplay>().IsLocked; }
	}

	[Fact]
	public void LevelNamesItsTutorialWhichOpensAndGoesWithIt ()
	{
		Game.OpenLevel(31, dismissTutorial: false);
		// Level 31's loop tutorial hangs under the engine's transform; after moving to level 30,
		// no tutorial display is left.
		Assert.Same(Game.Engine().transform, Object.FindObjectOfType<TutorialLoop>().transform.parent);
		Assert.Equal(CopyController.GetCopy("tutorialLoopHeader"), Object.FindObjectOfType<TutorialLoop>().GetComponentInChildren<TutorialToolip>().transform.FindChild("TextHeader").GetComponent<tk2dTextMesh>().text);

		PlayerHost.controller.RequestLocation("Level", DataController.GetLevelForID(30));
		PlayerHost.Wait(2);
		Assert.Empty(Object.FindObjectsOfType<AbstractTutorialDisplay>());
	}

	[Fact]
	public void SignalHintShowsWhenIdleHidesWhileDraggingAndGoesAfterTheFirstSignal ()
	{
		// a new player's intro level, on mobile the finger
		PlayerHost.Start("mobile", null, Game.NewPrefs());
		PlayerHost.Wait(3);
		// The finger hint waits through an idle spell: it is hidden at 3 s and shown by 11 s, and
		// the mouse hint stays inactive on mobile.
		Assert.False(Shows<TutorialSignalsCreate>("FingerDrag"));
		Assert.False(Object.FindObjectOfType<TutorialSignalsCreate>().transform.FindChild("MouseDrag").gameObject.activeSelf);
		PlayerHost.Wait(8);
		Assert.True(Shows<TutorialSignalsCreate>("FingerDrag"));

		Vector3 from = Game.ScreenPosition(0);
		// Holding a press and moving 200 pixels hides the hint; lifting the press brings it back
		// because no signal was made.
		PlayerHost.Down(from.x, from.y);
		PlayerHost.Move(from.x, from.y + 200);
		PlayerHost.Wait(0.5f);
		Assert.False(Shows<TutorialSignalsCreate>("FingerDrag"));
		PlayerHost.Up();
		PlayerHost.Wait(0.5f);
		Assert.True(Shows<TutorialSignalsCreate>("FingerDrag"));

		// Once a signal exists, the hint stays hidden.
		Game.Drag(0, 1);
		PlayerHost.Wait(0.5f);
		Assert.Single(Game.Engine().signals);
		Assert.False(Shows<TutorialSignalsCreate>("FingerDrag"));

		// on the web the mouse
		PlayerHost.Start("web", null, Game.NewPrefs());
		// On the web the mouse hint shows after 12 s of idling, and the finger hint is inactive.
		PlayerHost.Wait(12);
		Assert.True(Shows<TutorialSignalsCreate>("MouseDrag"));
		Assert.False(Object.FindObjectOfType<TutorialSignalsCreate>().transform.FindChild("FingerDrag").gameObject.activeSelf);
	}

	[Fact]
	public void RemovingTextGoesAfterTheFirstRemovalInformationLabelAfterTheFirstSignal ()
	{
		Game.OpenLevel(11);
		Assert.Equal(CopyController.GetCopy("tutorialSignalRemove"), Object.FindObjectOfType<TutorialSignalsRemove>().transform.FindChild("TextLabel").GetComponent<tk2dTextMesh>().text);
		Assert.True(Shows<TutorialSignalsRemove>("TextLabel"));
		// A new signal leaves the remove label up; only the first removal hides it along with the
		// tap finger.
		Game.Drag(0, 2);
		Assert.True(Shows<TutorialSignalsRemove>("TextLabel"));
		Game.TapSignal(0, 2);
		PlayerHost.Wait(0.5f);
		Assert.Empty(Game.Engine().signals);
		Assert.False(Shows<TutorialSignalsRemove>("TextLabel"));
		Assert.False(Shows<TutorialSignalsRemove>("FingerTap"));

		Game.OpenLevel(10);
		Assert.True(Shows<TutorialInformation>("TextLabelInformation"));
		// Level 10's information label goes with the first signal.
		Game.Drag(0, 1);
		Assert.False(Shows<TutorialInformation>("TextLabelInformation"));
	}

	[Fact]
	public void OverlayTutorialLocksTheGameUntilATapOrContinue ()
	{
		// the loop's tooltip over the darkened game: the game takes no drag, whose release closes it
		Game.OpenLevel(31, dismissTutorial: false);
		TutorialOverlayRenderer overlay = Object.FindObjectOfType<TutorialOverlayRenderer>();
		Assert.True(Locked);
		Assert.True(overlay.overlayQuad.gameObject.activeSelf);
		// This drag makes no signal but unlocks the game. Within a second the dark quad is off,
		// and the next drag works and hides the first arrow.
		Game.Drag(0, 1);
		Assert.Empty(Game.Engine().signals);
		Assert.False(Locked);
		PlayerHost.Wait(1);
		Assert.False(overlay.overlayQuad.gameObject.activeSelf);
		Game.Drag(0, 1);
		Assert.Single(Game.Engine().signals);
		Assert.False(Object.FindObjectOfType<TutorialLoop>().transform.FindChild("SpriteArrow1").gameObject.activeSelf);

		// the transceiver's Continue leads to its second stage, which spotlights the HUD's Help, then a tap frees the game
		Game.OpenLevel(12, dismissTutorial: false);
		// Continue moves to the second stage, which is still locked. Its spotlight sits at the
		// Help button's screen position, rounded to whole pixels in Show's text.
		PlayerHost.Press("ButtonContinue");
		PlayerHost.Wait(1);
		Assert.True(Locked);
		Assert.Contains(CopyController.GetCopy("tutorialTransceiverBody2"), PlayerHost.Show());
		Vector3 help = Game.Engine().GetComponent<GameDisplay>().cameraGameGUIFront.WorldToScreenPoint(Object.FindObjectOfType<OverlayGameGUI>().buttonHelp.transform.position);
		Assert.Contains(string.Format(", spotlight SpriteMask2 at {0:0} {1:0}", help.x, help.y), PlayerHost.Show());
		// A tap anywhere ends the stage and unlocks the game.
		PlayerHost.Tap(20, 20);
		Assert.False(Locked);
	}

	[Fact]
	public void ResultsTutorialShowsOnceAtLevel12 ()
	{
		// HasSeen is static and may have been set by earlier tests, so it is cleared first. The
		// first completion of level 12 then shows the tutorial and the second does not.
		TutorialResults.HasSeen = false;
		for (int i = 0; i < 2; i++) {
			Game.OpenLevel(12);
			Game.Drag(0, 2);
			Game.Drag(2, 3);
			Game.Drag(1, 4);
			PlayerHost.Wait(3);
			Assert.True(PlayerHost.controller.IsOverlayShowing("ResultsWeb"));
			Assert.Equal(i == 0, Object.FindObjectOfType<TutorialResults>() != null);
		}
	}

	[Fact]
	public void ThirdInvalidTapOfAKindShowsItsPromptForFourSeconds ()
	{
		Game.OpenLevel(11);
		GameObject tooltip = Game.Engine().GetComponent<GameDisplay>().prompts.transform.FindChild("TutorialTooltip").gameObject;
		// Two taps on receiver 2 give no prompt, but a third tap on receiver 3 does, so taps are
		// counted per kind of element, not per element.
		Game.Tap(2);
		Game.Tap(2);
		Assert.False(tooltip.activeSelf);
		Game.Tap(3);
		Assert.True(tooltip.activeSelf);
		Assert.Contains(CopyController.GetCopy("promptReceiverTap"), PlayerHost.Show());
		// The prompt stays about four seconds: there is no fade at 3.7 s, the out animation is
		// running by 4.2 s, and the prompt is hidden by 5.2 s.
		PlayerHost.Wait(3.7f);
		Assert.False(tooltip.GetComponent<Animation>()["AnimTooltipOut"].enabled);
		PlayerHost.Wait(0.5f);
		Assert.True(tooltip.GetComponent<Animation>()["AnimTooltipOut"].enabled);
		PlayerHost.Wait(1);
		Assert.False(tooltip.activeSelf);

		// the emptied transmitter shakes, sounds its refusal and has its own prompt
		Game.Drag(1, 2);
		// Cleared so that only sounds from these taps count.
		StandIn.SoundsStarted.Clear();
		Game.Tap(1);
		Game.Tap(1);
		Game.Tap(1);
		Assert.True(Game.Element<AbstractElement>(1).transform.FindChild("AnimTarget").animation["AnimShake"].enabled);
		Assert.Contains("negative-NONO", StandIn.SoundsStarted);
		Assert.Contains(CopyController.GetCopy("promptTransmitterTap"), PlayerHost.Show());
		// Pressing the frame fill dismisses the prompt within half a second.
		PlayerHost.Press("SpriteFrameFill");
		PlayerHost.Wait(0.5f);
		Assert.False(tooltip.activeSelf);

		// no signal onto the full receiver
		Game.Drag(0, 2);
		Assert.Single(Game.Engine().signals);

		// a prompt that comes while a tapped-away one fades out stays
		Game.Tap(3);
		Game.Tap(3);
		Game.Tap(1);
		Game.Tap(1);
		Game.Tap(1);
		PlayerHost.Press("SpriteFrameFill");
		// Two receiver taps came before the transmitter's three, so this is the third receiver
		// tap. The receiver count carries over across the other kind's prompt.
		Game.Tap(3);
		PlayerHost.Wait(1.5f);
		Assert.True(tooltip.activeSelf);
		Assert.Contains(CopyController.GetCopy("promptReceiverTap"), PlayerHost.Show());
	}
}
