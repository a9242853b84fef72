/*
 * Drives whole levels through PlayerHost and Game and checks GameEngine's state after each input.
 * It covers a completed intro leading to the title and saved progress, signals made by dragging
 * and removed by tapping, the CanConnect rules, cascading removal, and the HUD's replay, menu and
 * help buttons. Each test opens its own level, and display objects are counted across the scene
 * with FindObjectsOfType.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayLevelTests
{
	/// <summary>
	/// Counts the active signal icons in the scene; in these tests there is one per live signal.
	/// </summary>
	private static int SignalIcons ()
	{
		return Object.FindObjectsOfType<ComponentSignalIcon>().Length;
	}

	[Fact]
	public void IntroLevelCompletesIntoTheTitle ()
	{
		ApplicationController controller = PlayerHost.Start("mobile", null, Game.NewPrefs());
		// Two seconds lets the intro level load before the engine is read; the intro is level 0.
		PlayerHost.Wait(2);
		GameEngine engine = Game.Engine();
		Assert.Equal(0, engine.level.id);

		Game.Drag(0, 1);
		Assert.True(engine.IsComplete);
		// After completion the game moves on to the title by itself within these four seconds. The
		// completed level is saved as the comma-separated list "0".
		PlayerHost.Wait(4);

		Assert.Equal("Title", controller.currentLocation.viewName);
		Assert.True(PlayerController.IsLevelComplete(DataController.GetLevelAt(0)));
		Assert.Equal("0", PlayerPrefs.GetString("keyLevelsComplete"));
	}

	[Fact]
	public void DragMakesASignalAndTapRemovesIt ()
	{
		GameEngine engine = Game.OpenLevel(11);
		IReceiver receiver = Game.Element<IReceiver>(2);

		// Element 1 holds one packet: the signal moves it to receiver 2, so element 1 drops to 0
		// and receiver 2 rises to 1.
		Game.Drag(1, 2);
		Assert.Single(engine.signals);
		Assert.Equal(1, receiver.informationRecieved);
		Assert.Equal(0, engine.GetNumOfPacketsAtElement(Game.Element<AbstractElement>(1)));
		Assert.Equal(1, engine.GetNumOfPacketsAtElement(Game.Element<AbstractElement>(2)));
		Assert.Equal(1, SignalIcons());

		// Tapping the signal removes it after a short wait and returns the packet: element 1 goes
		// back to 1, the receiver to 0, and the icon is gone.
		Game.TapSignal(1, 2);
		PlayerHost.Wait(1);
		Assert.Empty(engine.signals);
		Assert.Equal(0, receiver.informationRecieved);
		Assert.Equal(1, engine.GetNumOfPacketsAtElement(Game.Element<AbstractElement>(1)));
		Assert.Equal(0, SignalIcons());
	}

	[Fact]
	public void CanConnectRules ()
	{
		GameEngine engine = Game.OpenLevel(11);
		ITransmitter one = Game.Element<ITransmitter>(1), two = Game.Element<ITransmitter>(0);
		IReceiver target1 = Game.Element<IReceiver>(2), target2 = Game.Element<IReceiver>(3);

		// Once a pair is joined, that same pair can't be joined again, while another transmitter
		// can still reach the same receiver.
		engine.CreateSignal(one, target2);
		Assert.False(engine.CanConnect(one, target2));
		Assert.True(engine.CanConnect(two, target2));
		engine.CreateSignal(two, target1);
		Assert.False(engine.CanConnect(one, target1));

		// No signal exists yet in level 71, so these answers come from the elements alone: the
		// first transmitter can't reach receiver 3 while the second can.
		engine = Game.OpenLevel(71);
		ITransmitter wave = Game.Element<ITransmitter>(0), exchange = Game.Element<ITransmitter>(1);
		IReceiver receiver = Game.Element<IReceiver>(3);
		Assert.False(engine.CanConnect(wave, receiver));
		Assert.True(engine.CanConnect(exchange, receiver));
		Assert.False(engine.CanConnect(Game.Element<ITransmitter>(2), Game.Element<IReceiver>(2)));
	}

	[Fact]
	public void RemovingASignalRemovesTheSignalsItFedDeepestFirst ()
	{
		GameEngine engine = Game.OpenLevel(12);
		ITransmitter transmitter = Game.Element<ITransmitter>(1);
		AbstractTransmitterReceiver transceiver = Game.Element<AbstractTransmitterReceiver>(2);
		IReceiver receiver = Game.Element<IReceiver>(3);
		// Packets pass through the transceiver: element 1 goes from 4 to 2 and the receiver ends
		// up holding 2.
		Signal first = engine.CreateSignal(transmitter, transceiver);
		Signal second = engine.CreateSignal(transceiver, receiver);
		Assert.Equal(2, receiver.informationRecieved);
		Assert.Equal(2, engine.GetNumOfPacketsAtElement(Game.Element<AbstractElement>(1)));

		List<Signal> removed = new List<Signal>();
		engine.EventSignalRemoved += (sender, signal) => removed.Add(signal);
		// Removing the upstream signal also removes the one it fed. The event fires for the
		// downstream signal first, then for the first one, and all 4 packets return to element 1.
		engine.RemoveSignal(first);

		Assert.Equal(new[] { second, first }, removed);
		Assert.Empty(engine.signals);
		Assert.Equal(0, receiver.informationRecieved);
		Assert.Equal(4, engine.GetNumOfPacketsAtElement(Game.Element<AbstractElement>(1)));
	}

	[Fact]
	public void HudReplayReloadsMenuAndHelpOpenWithTheLevel ()
	{
		GameEngine engine = Game.OpenLevel(10);
		Game.Drag(0, 1);

		PlayerHost.Press("ButtonReplay");
		PlayerHost.Wait(1);
		Game.DismissTutorial();
		GameEngine reloaded = Game.Engine();
		// Replay requests the GameReload location, which builds a new engine for the same level id
		// 10 with no signals.
		Assert.Equal("GameReload", PlayerHost.controller.targetLocation);
		Assert.NotSame(engine, reloaded);
		Assert.Empty(reloaded.signals);
		Assert.Equal(10, reloaded.level.id);
		Assert.Equal(0, SignalIcons());
		// only the reloaded level's display objects are left
		Assert.Equal(3, Object.FindObjectsOfType<InformationPacketDisplay>().Length);
		Assert.Single(Object.FindObjectsOfType<GamePrompts>());

		// Help opens from the menu, and the shown scene names the level as NETWORK 1.
		PlayerHost.Press("ButtonMenu");
		PlayerHost.Press("ButtonHelp");
		PlayerHost.Wait(1);
		Assert.True(PlayerHost.controller.IsOverlayShowing("Help"));
		Assert.Contains("NETWORK 1", PlayerHost.Show());
	}
}
