using System.Linq;
using UnityEngine;
using Xunit;

/// Each element type and objective played in its level of worlds 2-7, with the player's drags and taps.
public class ElementTests
{
	private static GameEngine _engine;

	/*****************************************************************************************************/
	// elements

	[Fact]
	public void TransceiverPassesOnWhatItReceivesPlusItsOwnPackets ()
	{
		Open(20);
		Drag(0, 1);
		Assert.Equal(4, Element<Transceiver>(1).informationAvailable);

		Drag(1, 2);
		Assert.Equal(2, Element<Receiver>(2).informationRecieved);
		Assert.Equal(2, Element<Transceiver>(1).informationAvailable);
	}

	[Fact]
	public void LoopOfTransceiversFills ()
	{
		Open(31);
		Drag(0, 1);
		Drag(1, 2);
		Drag(2, 3);
		Assert.False(_engine.IsComplete);

		Drag(3, 0);
		Assert.True(_engine.IsComplete);
		Assert.All(_engine.receivers, r => Assert.Equal(1, ((Transceiver)r).informationAvailable));
	}

	[Fact]
	public void SwapperGroupIsFixedByTheFirstSignalInAndFreedWhenItGoes ()
	{
		Open(71);
		SwapperTransmitter swapper = Element<SwapperTransmitter>(2);
		Drag(0, 2);
		Assert.Equal(ElementGroup.Exchange, swapper.transmitterGroup);
		Drag(1, 2);
		Assert.Equal("0:2", Signals());

		Tap(0, 2);
		Assert.Equal("", Signals());
		Assert.False(swapper.IsGroupSet);

		Drag(1, 2);
		Assert.Equal("1:2", Signals());
		Assert.Equal(ElementGroup.Wave, swapper.transmitterGroup);
	}

	[Fact]
	public void BoosterTakesOneInputAndDoublesEachPacket ()
	{
		Open(50);
		Drag(0, 1);
		Assert.Equal(4, Element<SignalBooster>(1).informationAvailable);

		Drag(5, 1);
		Assert.Equal("0:1", Signals());
	}

	[Fact]
	public void RadialCannotBeDraggedFromAndLinksEveryMatchingReceiverInItsRadius ()
	{
		Open(40);
		Drag(1, 2);
		Assert.Equal("", Signals());

		Drag(0, 7);
		Drag(0, 1);
		Assert.Equal("0:7,0:1,1:2,1:3", Signals());
		Assert.Equal(SignalType.Cell, _engine.GetSignal(Element<ITransmitter>(1), Element<IReceiver>(3)).type);
		Assert.True(Element<Receiver>(2).IsComplete && Element<Receiver>(3).IsComplete);
	}

	[Fact]
	public void PacketsFedToOneCellAreSentFromAnother ()
	{
		Open(60);
		Drag(0, 1);
		Drag(2, 3);
		Assert.Equal(2, Element<Receiver>(3).informationRecieved);
		Assert.Equal(2, Element<CellTransmitter>(1).informationAvailable);
	}

	[Fact]
	public void LevelCompletesWithoutItsShard ()
	{
		Open(30);
		Drag(0, 1);
		Drag(0, 2);
		PlayerHost.Wait(3);

		Assert.True(_engine.IsComplete);
		Assert.Equal(0, Element<Shard>(3).informationRecieved);
		Assert.True(PlayerController.IsLevelComplete(_engine.level));
	}

	[Fact]
	public void BlocksStopADragOfTheirGroupNotOfAnother ()
	{
		// line, circle, hexagon: (level, blocked from, to, crossing from, to)
		int[][] cases = { new[] { 21, 0, 3, 6, 7 }, new[] { 41, 0, 1, 6, 7 }, new[] { 51, 0, 3, 5, 6 } };
		foreach (int[] c in cases) {
			Open(c[0]);
			Drag(c[1], c[2]);
			Assert.Equal("", Signals());
			Drag(c[3], c[4]);
			Assert.Equal(c[3] + ":" + c[4], Signals());
		}
	}

	[Fact]
	public void PlacedSignalIsARealSignalOnceTheLevelLoads ()
	{
		Open(70);

		Assert.Equal("0:1", Signals());
		Assert.Equal(2, Element<SwapperTransmitter>(1).informationRecieved);
		Assert.Empty(Object.FindObjectsOfType<PlacedSignal>());
		Assert.Single(Object.FindObjectsOfType<ComponentSignalIcon>());
	}

	/*****************************************************************************************************/
	// objectives: the id is saved with the level only when met

	[Fact]
	public void SignalCountObjectiveCountsCableSignals ()
	{
		Open(30);
		Drag(6, 1);
		Drag(0, 3);
		Drag(0, 2);
		Assert.DoesNotContain(7, Completed());

		Open(30, false);
		Drag(0, 1);
		Drag(0, 2);
		Assert.Contains(7, Completed());

		Open(40, false);
		Drag(0, 7);
		Drag(0, 1);
		Drag(6, 5);
		Assert.Contains(10, Completed());
	}

	[Fact]
	public void CrossedWiresObjectiveIsMissedWhenSignalsCross ()
	{
		Open(31);
		Drag(0, 1);
		Drag(1, 3);
		Drag(3, 2);
		Drag(2, 0);
		Assert.DoesNotContain(9, Completed());

		Open(31, false);
		Drag(0, 1);
		Drag(1, 2);
		Drag(2, 3);
		Drag(3, 0);
		Assert.Contains(9, Completed());
	}

	[Fact]
	public void TargetValueObjectiveNeedsTheTargetFullAndHoldingPackets ()
	{
		Open(71);
		Drag(0, 2);
		Game.DismissTutorial();
		Drag(2, 3);
		Assert.DoesNotContain(17, Completed());

		Open(71, false);
		Drag(0, 2);
		Game.DismissTutorial();
		Drag(1, 3);
		Assert.Contains(17, Completed());
	}

	/*****************************************************************************************************/
	// helpers

	private static void Open (int id, bool start = true)
	{
		if (start) {
			Game.StartReturning();
		}
		PlayerHost.controller.RequestLocation("Level", DataController.GetLevelForID(id));
		PlayerHost.Wait(2);
		Game.DismissTutorial();
		_engine = Object.FindObjectOfType<GameEngine>();
	}

	private static T Element<T> (int creationID) where T : class
	{
		return _engine.elements.First(e => e.creationID == creationID) as T;
	}

	private static Vector3 Screen (int creationID)
	{
		return _engine.GetComponent<GameDisplay>().cameraGame.WorldToScreenPoint(Element<AbstractElement>(creationID).transform.position);
	}

	private static void Drag (int from, int to)
	{
		Vector3 a = Screen(from);
		Vector3 b = Screen(to);
		PlayerHost.Drag(a.x, a.y, b.x, b.y);
	}

	/// Taps the middle of the signal between two elements
	private static void Tap (int from, int to)
	{
		Vector3 p = Vector3.Lerp(Screen(from), Screen(to), 0.5f);
		PlayerHost.Tap(p.x, p.y);
	}

	private static string Signals ()
	{
		return string.Join(",", _engine.signals.Select(s => ((AbstractElement)s.from).creationID + ":" + ((AbstractElement)s.to).creationID));
	}

	/// The objectives saved in the prefs once the level has completed
	private static int[] Completed ()
	{
		PlayerHost.Wait(3);
		Assert.True(_engine.IsComplete);
		return PlayerPrefs.GetString("keyObjectives").Split(',').Where(s => s.Length > 0).Select(int.Parse).ToArray();
	}
}
