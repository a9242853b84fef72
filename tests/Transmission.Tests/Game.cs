using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Starts the game as the Player does, with its prefs in a temporary file.
public static class Game
{
	public static string NewPrefs (params string[] keyValues)
	{
		// Only the unique temporary name is kept: the file GetTempFileName creates is deleted
		// before the prefs use it.
		string path = Path.GetTempFileName();
		File.Delete(path);
		// Reset must come first, because it clears the prefs and sets PrefsFile back to null.
		StandIn.Reset();
		StandIn.PrefsFile = path;
		// The arguments are key/value pairs. An odd count throws on the last key.
		for (int i = 0; i < keyValues.Length; i += 2) {
			PlayerPrefs.SetString(keyValues[i], keyValues[i + 1]);
		}
		// This writes the prefs to the file before the Player starts from it.
		PlayerPrefs.Save();
		return path;
	}

	/// A player who has completed the given levels, at the title after start-up
	public static ApplicationController StartReturning (string completed = "0", string platform = "mobile", string url = null)
	{
		ApplicationController controller = PlayerHost.Start(platform, url, NewPrefs("keyLevelsComplete", completed));
		PlayerHost.Wait(3);
		return controller;
	}

	/// A returning player who opens the level directly, its tutorial dismissed unless it should stay
	public static GameEngine OpenLevel (int id, bool dismissTutorial = true)
	{
		StartReturning();
		PlayerHost.controller.RequestLocation("Level", DataController.GetLevelForID(id));
		PlayerHost.Wait(2);
		if (dismissTutorial) {
			DismissTutorial();
		}
		return Engine();
	}

	/// The engine of the level the game shows
	public static GameEngine Engine ()
	{
		return ((ViewGame)PlayerHost.controller.currentLocation).GetComponentInChildren<GameEngine>();
	}

	/// Taps away the tutorial that locks a level as it opens (a two-stage one takes a second tap)
	public static void DismissTutorial ()
	{
		// At most two taps are made, stopping early once the level is unlocked.
		for (int i = 0; i < 2 && UnityEngine.Object.FindObjectOfType<GameDisplay>().IsLocked; i++) {
			PlayerHost.Tap(0, 0);
			PlayerHost.Wait(0.5f);
		}
	}

	/// The element of the shown level with that creation id
	public static T Element<T> (int creationID) where T : class
	{
		// This gives null when no element has that id or when the element is not a T.
		return Engine().elements.Find(e => e.creationID == creationID) as T;
	}

	/// Where the element is on the screen
	public static Vector3 ScreenPosition (int creationID)
	{
		return Engine().GetComponent<GameDisplay>().cameraGame.WorldToScreenPoint(Element<AbstractElement>(creationID).transform.position);
	}

	/// Drags from one element to another, as the player draws a signal
	public static void Drag (int from, int to)
	{
		Vector3 a = ScreenPosition(from), b = ScreenPosition(to);
		PlayerHost.Drag(a.x, a.y, b.x, b.y);
		PlayerHost.Wait(0.5f);
	}

	public static void Tap (int creationID)
	{
		Vector3 at = ScreenPosition(creationID);
		PlayerHost.Tap(at.x, at.y);
	}

	/// Taps the middle of the signal between two elements
	public static void TapSignal (int from, int to)
	{
		Vector3 middle = Vector3.Lerp(ScreenPosition(from), ScreenPosition(to), 0.5f);
		PlayerHost.Tap(middle.x, middle.y);
	}

	/// The map's button of a level
	public static ComponentLevelButtonFlat LevelButton (int levelID)
	{
		return PlayerHost.controller.currentLocation.GetComponentsInChildren<ComponentLevelButtonFlat>(true).Single(b => !b.IsShape && b.level.id == levelID);
	}

	/// Presses a button of the map as the Player does (by its number on the screen); false when it takes no press
	public static bool Press (ComponentLevelButtonFlat button)
	{
		PlayerHost.Show();
		// Buttons are numbered from 1 in the order PlayerHost.Buttons lists them.
		return PlayerHost.Press((PlayerHost.Buttons().IndexOf(button.gameObject) + 1).ToString());
	}

	/// What the game prints from now on (Debug.Log, opened URLs, JavaScript calls, analytics hits)
	public static StringWriter CaptureOutput ()
	{
		StringWriter output = new StringWriter();
		// This replaces the console's output for the rest of the process.
		Console.SetOut(output);
		return output;
	}
}

/// Serves stubs/config/config.xml on loopback as the config server, which makes the game online; disposing ends it.
public sealed class ConfigServer : IDisposable
{
	private HttpListener _listener = new HttpListener();

	public ConfigServer ()
	{
		// Port 0 lets the system pick a free port. The probe is stopped so HttpListener can take
		// that port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// ResourcesPath is src/Assets/Resources, so three levels up is the folder that holds src
		// and stubs.
		byte[] config = File.ReadAllBytes(Path.Combine(StandIn.ResourcesPath, "..", "..", "..", "stubs", "config", "config.xml"));
		_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		_listener.Start();
		Task.Run(() => {
			while (_listener.IsListening) {
				// Every request gets config.xml, whatever its path.
				HttpListenerResponse response = _listener.GetContext().Response;
				response.OutputStream.Write(config, 0, config.Length);
				response.Close();
			}
		});
		// HostMap reads this only once after each StandIn.Reset, so it has to be set before
		// Game.NewPrefs resets.
		Environment.SetEnvironmentVariable("STANDIN_HOSTS", "game-config.example=127.0.0.1:" + port);
	}

	public void Dispose ()
	{
		Environment.SetEnvironmentVariable("STANDIN_HOSTS", null);
		_listener.Close();
		// The game is left with an empty config, so later tests do not keep the served one.
		ApplicationController.ParseConfig("<config/>");
	}
}
