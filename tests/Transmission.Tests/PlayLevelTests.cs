using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayLevelTests
{
	private static AbstractElement Element (GameEngine engine, int creationID)
	{
		return engine.elements.Find(e => e.creationID == creationID);
	}

	private static Vector3 At (GameEngine engine, int creationID)
	{
		return engine.GetComponent<GameDisplay>().cameraGame.WorldToScreenPoint(Element(engine, creationID).transform.position);
	}

	private static void Drag (GameEngine engine, int from, int to)
	{
		Vector3 a = At(engine, from), b = At(engine, to);
		PlayerHost.Drag(a.x, a.y, b.x, b.y);
		PlayerHost.Wait(1);
	}

	private static int SignalIcons ()
	{
		return Object.FindObjectsOfType<ComponentSignalIcon>().Length;
	}

	[Fact]
	public void IntroLevelCompletesIntoTheTitle ()
	{
		ApplicationController controller = PlayerHost.Start("mobile", null, Game.NewPrefs());
		PlayerHost.Wait(2);
		GameEngine engine = Game.Engine();

		Drag(engine, 0, 1);
		Assert.True(engine.IsComplete);
		PlayerHost.Wait(4);

		Assert.Equal("Title", controller.currentLocation.viewName);
		Assert.True(PlayerController.IsLevelComplete(DataController.GetLevelAt(0)));
		Assert.Equal("0", PlayerPrefs.GetString("keyLevelsComplete"));
	}

	[Fact]
	public void DragMakesASignalAndTapRemovesIt ()
	{
		GameEngine engine = Game.OpenLevel(11);
		IReceiver receiver = (IReceiver)Element(engine, 2);

		Drag(engine, 1, 2);
		Assert.Single(engine.signals);
		Assert.Equal(1, receiver.informationRecieved);
		Assert.Equal(0, engine.GetNumOfPacketsAtElement(Element(engine, 1)));
		Assert.Equal(1, engine.GetNumOfPacketsAtElement(Element(engine, 2)));
		Assert.Equal(1, SignalIcons());

		Vector3 middle = Vector3.Lerp(At(engine, 1), At(engine, 2), 0.5f);
		PlayerHost.Tap(middle.x, middle.y);
		PlayerHost.Wait(1);
		Assert.Empty(engine.signals);
		Assert.Equal(0, receiver.informationRecieved);
		Assert.Equal(1, engine.GetNumOfPacketsAtElement(Element(engine, 1)));
		Assert.Equal(0, SignalIcons());
	}

	[Fact]
	public void InvalidTapsAndDragsMakeNoSignal ()
	{
		GameEngine engine = Game.OpenLevel(11);
		Drag(engine, 1, 2);
		StandIn.SoundsStarted.Clear();

		// the emptied transmitter: shakes, plays the negative sound, prompts on the third tap
		Vector3 empty = At(engine, 1);
		for (int i = 0; i < 3; i++)
		{
			PlayerHost.Tap(empty.x, empty.y);
		}
		Assert.True(Element(engine, 1).transform.FindChild("AnimTarget").animation["AnimShake"].enabled);
		Assert.Contains("negative-NONO", StandIn.SoundsStarted);
		Assert.Contains(CopyController.GetCopy("promptTransmitterTap"), PlayerHost.Show());

		// onto the full receiver
		Drag(engine, 0, 2);
		Assert.Single(engine.signals);
	}

	[Fact]
	public void CanConnectRules ()
	{
		GameEngine engine = Game.OpenLevel(11);
		ITransmitter one = (ITransmitter)Element(engine, 1), two = (ITransmitter)Element(engine, 0);
		IReceiver target1 = (IReceiver)Element(engine, 2), target2 = (IReceiver)Element(engine, 3);

		engine.CreateSignal(one, target2);
		Assert.False(engine.CanConnect(one, target2));
		Assert.True(engine.CanConnect(two, target2));
		engine.CreateSignal(two, target1);
		Assert.False(engine.CanConnect(one, target1));

		engine = Game.OpenLevel(71);
		ITransmitter wave = (ITransmitter)Element(engine, 0), exchange = (ITransmitter)Element(engine, 1);
		IReceiver receiver = (IReceiver)Element(engine, 3);
		Assert.False(engine.CanConnect(wave, receiver));
		Assert.True(engine.CanConnect(exchange, receiver));
		Assert.False(engine.CanConnect((ITransmitter)Element(engine, 2), (IReceiver)Element(engine, 2)));
	}

	[Fact]
	public void RemovingASignalRemovesTheSignalsItFedDeepestFirst ()
	{
		GameEngine engine = Game.OpenLevel(12);
		ITransmitter transmitter = (ITransmitter)Element(engine, 1);
		AbstractTransmitterReceiver transceiver = (AbstractTransmitterReceiver)Element(engine, 2);
		IReceiver receiver = (IReceiver)Element(engine, 3);
		Signal first = engine.CreateSignal(transmitter, transceiver);
		Signal second = engine.CreateSignal(transceiver, receiver);
		Assert.Equal(2, receiver.informationRecieved);
		Assert.Equal(2, engine.GetNumOfPacketsAtElement(Element(engine, 1)));

		List<Signal> removed = new List<Signal>();
		engine.EventSignalRemoved += (sender, signal) => removed.Add(signal);
		engine.RemoveSignal(first);

		Assert.Equal(new[] { second, first }, removed);
		Assert.Empty(engine.signals);
		Assert.Equal(0, receiver.informationRecieved);
		Assert.Equal(4, engine.GetNumOfPacketsAtElement(Element(engine, 1)));
	}

	[Fact]
	public void CompletingALevelSavesProgressAndShowsTheResult ()
	{
		GameEngine engine = Game.OpenLevel(11);
		Drag(engine, 1, 3);
		Drag(engine, 0, 2);
		Drag(engine, 0, 3);
		Assert.True(engine.IsComplete);
		PlayerHost.Wait(2);

		// input stops
		Vector3 middle = Vector3.Lerp(At(engine, 0), At(engine, 2), 0.5f);
		PlayerHost.Tap(middle.x, middle.y);
		Assert.Equal(3, engine.signals.Count);

		LevelVO level = DataController.GetLevelForID(11);
		Assert.True(PlayerController.IsLevelComplete(level));
		Assert.True(PlayerController.IsObjectiveComplete(level.objectives[0]));
		Assert.Equal("0,11", PlayerPrefs.GetString("keyLevelsComplete"));
		Assert.True(PlayerHost.controller.IsOverlayShowing("ResultsWeb"));
		Assert.Contains("NETWORK COMPLETE", PlayerHost.Show());
	}

	[Fact]
	public void HudReplayReloadsMenuAndHelpOpenWithTheLevel ()
	{
		GameEngine engine = Game.OpenLevel(10);
		Drag(engine, 0, 1);

		PlayerHost.Press("ButtonReplay");
		PlayerHost.Wait(1);
		Game.DismissTutorial();
		GameEngine reloaded = Game.Engine();
		Assert.Equal("GameReload", PlayerHost.controller.targetLocation);
		Assert.NotSame(engine, reloaded);
		Assert.Empty(reloaded.signals);
		Assert.Equal(10, reloaded.level.id);
		Assert.Equal(0, SignalIcons());
		// only the reloaded level's display objects are left
		Assert.Equal(3, Object.FindObjectsOfType<InformationPacketDisplay>().Length);
		Assert.Single(Object.FindObjectsOfType<GamePrompts>());

		PlayerHost.Press("ButtonMenu");
		PlayerHost.Press("ButtonHelp");
		PlayerHost.Wait(1);
		Assert.True(PlayerHost.controller.IsOverlayShowing("Help"));
		Assert.Contains("NETWORK 1", PlayerHost.Show());
	}
}
