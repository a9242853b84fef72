/*
 * Checks the recorded-session path end to end: RecordedAction's comma format, and the recording of
 * a level's creates and removes. It saves them to a file and replays them after a reload, and
 * tries a replay into a level that lacks the named elements. It also covers the level XML round
 * trip through LevelSerialiser, including under a comma-decimal culture.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SessionTests
{
	[Fact]
	public void RecordedActionsEncodeAndDecode ()
	{
		// Each action is a type, a time, then one or more from:to pairs. Type 0 is CREATE and type
		// 1 is REMOVE, and Encode writes the same text back.
		RecordedAction create = new RecordedAction("0,1.25,0:1");
		RecordedAction remove = new RecordedAction("1,3.5,0:1,1:2");

		Assert.Equal(RecordedActionType.CREATE, create.type);
		Assert.Equal(1.25f, create.time);
		Assert.Equal(new List<string> { "0:1" }, create.signals);
		Assert.Equal(RecordedActionType.REMOVE, remove.type);
		Assert.Equal(new List<string> { "0:1", "1:2" }, remove.signals);
		Assert.Equal("1,3.5,0:1,1:2", remove.Encode());
	}

	[Fact]
	public void RecordedSessionReplaysIntoTheSameLevel ()
	{
		GameEngine engine = Game.OpenLevel(10);
		engine.CreateSignal(Game.Element<ITransmitter>(0), Game.Element<IReceiver>(1));
		PlayerHost.Wait(1);
		engine.RemoveSignal(engine.signals[0]);
		PlayerHost.Wait(1);
		engine.CreateSignal(Game.Element<ITransmitter>(0), Game.Element<IReceiver>(2));
		// The session of create, remove and create, about a second apart, is saved before the
		// level reloads.
		string file = Path.GetTempFileName();
		PlayerHost.SaveSession(file);
		Assert.Equal(new[] { RecordedActionType.CREATE, RecordedActionType.REMOVE, RecordedActionType.CREATE }, engine.actions.Select(a => a.type));

		// Reloading gives a new engine with no signals, so the replay starts from an empty level.
		PlayerHost.controller.RequestLocation("GameReload", DataController.GetLevelForID(10));
		PlayerHost.Wait(2);
		engine = Object.FindObjectOfType<GameEngine>();
		Assert.Empty(engine.signals);
		PlayerHost.Replay(file);

		PlayerHost.Wait(1.5f);
		// At 1.5 s into the replay only the first create has taken effect. After 3 s more the
		// replay has printed FINISHED, and only signal 0:2 remains.
		Assert.Equal("0:1", string.Join(",", engine.signals.Select(s => ((AbstractElement)s.from).creationID + ":" + ((AbstractElement)s.to).creationID)));
		StringWriter output = Game.CaptureOutput();
		PlayerHost.Wait(3);
		Assert.Contains("FINISHED", output.ToString());
		Assert.Equal("0:2", string.Join(",", engine.signals.Select(s => ((AbstractElement)s.from).creationID + ":" + ((AbstractElement)s.to).creationID)));
	}

	[Fact]
	public void SessionOfAnotherLevelStopsAtTheMissingElement ()
	{
		string file = Path.GetTempFileName();
		// Actions are separated by ';'. The second action names element 2, which the replay does
		// not find in level 0, so it stops after one signal and logs why.
		File.WriteAllText(file, "0,0,0:1;0,0.5,0:2");
		GameEngine engine = Game.OpenLevel(0);
		PlayerHost.Replay(file);

		StringWriter output = Game.CaptureOutput();
		PlayerHost.Wait(2);
		Assert.Single(engine.signals);
		Assert.Contains("level must have changed", output.ToString());
	}

	[Fact]
	public void EncodedLevelDecodesToTheSameElements ()
	{
		GameEngine engine = Game.OpenLevel(10);
		string xml = PlayerHost.Encode();
		// Builds one line per element and objective, sorted by creation id so the order of the
		// source lists doesn't matter.
		string before = string.Join("\n", engine.elements.Concat(engine.objectives.Values.Cast<AbstractElement>()).OrderBy(e => e.creationID).Select(Describe));

		foreach (AbstractElement e in Object.FindObjectsOfType<AbstractElement>()) {
			Object.Destroy(e.gameObject);
		}
		// Destroy takes effect at the end of the frame, so one frame passes before decoding to
		// leave only the decoded elements.
		PlayerHost.Frames(1);
		Level level = LevelSerialiser.Decode(xml, DataController.resourceLookup, engine.GetComponent<GameDisplay>().cameraGame);

		Assert.Equal(before, string.Join("\n", level.elements.OrderBy(e => e.creationID).Select(Describe)));
	}

	[Fact]
	public void LevelReadsAndWritesItsDecimalsOnACommaDecimalSystem ()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE writes decimals with a comma, yet the level must still read 2.5 and 4.5 and write
		// them with dots. The finally block restores the culture for later tests.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			Game.OpenLevel(40);
			Assert.Equal(new Vector3(2.5f, -2.5f, 0), Game.Element<Receiver>(3).transform.localPosition);
			Assert.Equal(4.5f, Game.Element<RadialTransmitter>(1).minRadius);
			Assert.Equal(0.5f, DataController.GetSignalForType("Cable").speedChangeTime);
			string xml = PlayerHost.Encode();
			Assert.Contains("position=\"2.5,-2.5,0\"", xml);
			Assert.Contains("minRadius=\"4.5\"", xml);
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}

	private static string Describe (AbstractElement e)
	{
		System.Collections.Hashtable props = e.Serialize();
		// Keys are sorted because a Hashtable's order isn't fixed. Each line holds the creation
		// id, type name, position and sorted key=value pairs.
		return e.creationID + " " + e.GetType().Name + " " + e.transform.localPosition + " " + string.Join(",", props.Keys.Cast<object>().OrderBy(k => k.ToString()).Select(k => k + "=" + props[k]));
	}
}
