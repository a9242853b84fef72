/*
 * Opens single levels through the Game helpers and drags between elements by creation id, as a
 * player would. It then checks element counters, the engine's signal list, and the objective ids
 * saved in the prefs. Each test reopens its level, which restarts the game with new prefs, so no
 * test depends on another's state. Signals renders the engine's list as "from:to" pairs, and
 * Completed waits for the level to finish before it reads the saved objectives.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// Each element type and objective played in its level of worlds 2-7, with the player's drags and taps.
public class ElementTests
{
	/*****************************************************************************************************/
	// elements

	[Fact]
	public void TransceiverPassesOnWhatItReceivesPlusItsOwnPackets ()
	{
		Game.OpenLevel(20);
		Game.Drag(0, 1);
		// After the first drag the transceiver holds 4 packets; once it sends on, the receiver
		// gets 2 and 2 stay available in the transceiver.
		Assert.Equal(4, Game.Element<Transceiver>(1).informationAvailable);

		Game.Drag(1, 2);
		Assert.Equal(2, Game.Element<Receiver>(2).informationRecieved);
		Assert.Equal(2, Game.Element<Transceiver>(1).informationAvailable);
	}

	[Fact]
	public void LoopOfTransceiversFills ()
	{
		GameEngine engine = Game.OpenLevel(31);
		Game.Drag(0, 1);
		Game.Drag(1, 2);
		Game.Drag(2, 3);
		// Three links leave the loop open; only the closing drag from 3 back to 0 completes the
		// level.
		Assert.False(engine.IsComplete);

		Game.Drag(3, 0);
		Assert.True(engine.IsComplete);
		// The cast holds only because every receiver of this level is a Transceiver; each ends
		// with 1 packet.
		Assert.All(engine.receivers, r => Assert.Equal(1, ((Transceiver)r).informationAvailable));
	}

	[Fact]
	public void SwapperGroupIsFixedByTheFirstSignalInAndFreedWhenItGoes ()
	{
		Game.OpenLevel(71);
		SwapperTransmitter swapper = Game.Element<SwapperTransmitter>(2);
		Game.Drag(0, 2);
		// The first signal in fixes the swapper's group to the sender's, so the drag from element
		// 1 is refused and only 0:2 exists.
		Assert.Equal(ElementGroup.Exchange, swapper.transmitterGroup);
		Game.Drag(1, 2);
		Assert.Equal("0:2", Signals());

		// Tapping the middle of the signal removes it, which frees the group, so the same drag
		// from 1 now succeeds and sets Wave.
		Game.TapSignal(0, 2);
		Assert.Equal("", Signals());
		Assert.False(swapper.IsGroupSet);

		Game.Drag(1, 2);
		Assert.Equal("1:2", Signals());
		Assert.Equal(ElementGroup.Wave, swapper.transmitterGroup);
	}

	[Fact]
	public void BoosterTakesOneInputAndDoublesEachPacket ()
	{
		Game.OpenLevel(50);
		Game.Drag(0, 1);
		Assert.Equal(4, Game.Element<SignalBooster>(1).informationAvailable);

		// A second input, from element 5, is refused, leaving the list as it was.
		Game.Drag(5, 1);
		Assert.Equal("0:1", Signals());
	}

	[Fact]
	public void RadialCannotBeDraggedFromAndLinksEveryMatchingReceiverInItsRadius ()
	{
		Game.OpenLevel(40);
		// The radial element 1 cannot be dragged from, so no signal appears.
		Game.Drag(1, 2);
		Assert.Equal("", Signals());

		Game.Drag(0, 7);
		Game.Drag(0, 1);
		// One drag into the radial adds its links to 2 and 3 after 0:7 and 0:1.
		Assert.Equal("0:7,0:1,1:2,1:3", Signals());
		Assert.Equal(SignalType.Cell, Game.Engine().GetSignal(Game.Element<ITransmitter>(1), Game.Element<IReceiver>(3)).type);
		Assert.True(Game.Element<Receiver>(2).IsComplete && Game.Element<Receiver>(3).IsComplete);
	}

	[Fact]
	public void PacketsFedToOneCellAreSentFromAnother ()
	{
		Game.OpenLevel(60);
		Game.Drag(0, 1);
		// the cells share their packets: one cannot send to another
		Game.Drag(1, 2);
		// Only the 0:1 signal exists.
		Assert.Single(Game.Engine().signals);
		Game.Drag(2, 3);
		// Cell 2 sends the packets fed to cell 1: receiver 3 gets 2, and cell 1 reports 2
		// available.
		Assert.Equal(2, Game.Element<Receiver>(3).informationRecieved);
		Assert.Equal(2, Game.Element<CellTransmitter>(1).informationAvailable);
	}

	[Fact]
	public void LevelCompletesWithoutItsShard ()
	{
		GameEngine engine = Game.OpenLevel(30);
		Game.Drag(0, 1);
		Game.Drag(0, 2);
		// The wait lets the completion be recorded; shard 3 receives nothing, yet PlayerController
		// counts the level complete.
		PlayerHost.Wait(3);

		Assert.True(engine.IsComplete);
		Assert.Equal(0, Game.Element<Shard>(3).informationRecieved);
		Assert.True(PlayerController.IsLevelComplete(engine.level));
	}

	[Fact]
	public void BlocksStopADragOfTheirGroupNotOfAnother ()
	{
		// line, circle, hexagon: (level, blocked from, to, crossing from, to)
		int[][] cases = { new[] { 21, 0, 3, 6, 7 }, new[] { 41, 0, 1, 6, 7 }, new[] { 51, 0, 3, 5, 6 } };
		// Each case opens a fresh level: the blocked drag leaves no signal, and the drag of the
		// other group leaves exactly that one.
		foreach (int[] c in cases) {
			Game.OpenLevel(c[0]);
			Game.Drag(c[1], c[2]);
			Assert.Equal("", Signals());
			Game.Drag(c[3], c[4]);
			Assert.Equal(c[3] + ":" + c[4], Signals());
		}
	}

	[Fact]
	public void PlacedSignalIsARealSignalOnceTheLevelLoads ()
	{
		Game.OpenLevel(70);

		// The placed signal of the level data is turned into an engine signal on load: element 1
		// has received 2, no PlacedSignal remains, and one signal icon shows.
		Assert.Equal("0:1", Signals());
		Assert.Equal(2, Game.Element<SwapperTransmitter>(1).informationRecieved);
		Assert.Empty(Object.FindObjectsOfType<PlacedSignal>());
		Assert.Single(Object.FindObjectsOfType<ComponentSignalIcon>());
	}

	/*****************************************************************************************************/
	// objectives: the id is saved with the level only when met

	[Fact]
	public void SignalCountObjectiveCountsCableSignals ()
	{
		Game.OpenLevel(30);
		Game.Drag(6, 1);
		Game.Drag(0, 3);
		Game.Drag(0, 2);
		// With the extra drag from 6, objective 7 is missed; with only the two drags from 0 it is
		// saved.
		Assert.DoesNotContain(7, Completed());

		Game.OpenLevel(30);
		Game.Drag(0, 1);
		Game.Drag(0, 2);
		Assert.Contains(7, Completed());
	}

	[Fact]
	public void CrossedWiresObjectiveIsMissedWhenSignalsCross ()
	{
		Game.OpenLevel(31);
		Game.Drag(0, 1);
		Game.Drag(1, 3);
		Game.Drag(3, 2);
		Game.Drag(2, 0);
		// The links 1→3 and 2→0 cross, so objective 9 is missed; the loop in order meets it.
		Assert.DoesNotContain(9, Completed());

		Game.OpenLevel(31);
		Game.Drag(0, 1);
		Game.Drag(1, 2);
		Game.Drag(2, 3);
		Game.Drag(3, 0);
		Assert.Contains(9, Completed());
	}

	[Fact]
	public void TargetValueObjectiveNeedsTheTargetFullAndHoldingPackets ()
	{
		Game.OpenLevel(71);
		Game.Drag(0, 2);
		// A tutorial locks the level again after the swapper's first signal and must be dismissed
		// before the next drag.
		Game.DismissTutorial();
		Game.Drag(2, 3);
		// Sending on from the swapper to 3 misses objective 17, while feeding 3 from element 1
		// meets it.
		Assert.DoesNotContain(17, Completed());

		Game.OpenLevel(71);
		Game.Drag(0, 2);
		Game.DismissTutorial();
		Game.Drag(1, 3);
		Assert.Contains(17, Completed());
	}

	/*****************************************************************************************************/
	// helpers

	private static string Signals ()
	{
		// With no signals the join gives "", which the tests use as "nothing linked".
		return string.Join(",", Game.Engine().signals.Select(s => ((AbstractElement)s.from).creationID + ":" + ((AbstractElement)s.to).creationID));
	}

	/// The objectives saved in the prefs once the level has completed
	private static int[] Completed ()
	{
		PlayerHost.Wait(3);
		Assert.True(Game.Engine().IsComplete);
		// An empty pref splits into one empty string; the Length filter drops it, so the result is
		// an empty array rather than an int.Parse failure.
		return PlayerPrefs.GetString("keyObjectives").Split(',').Where(s => s.Length > 0).Select(int.Parse).ToArray();
	}
}
