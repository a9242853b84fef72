using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Starts the game as the Player does, with its prefs in a temporary file.
public static class Game
{
	public static string NewPrefs (params string[] keyValues)
	{
		string path = Path.GetTempFileName();
		File.Delete(path);
		StandIn.Reset();
		StandIn.PrefsFile = path;
		for (int i = 0; i < keyValues.Length; i += 2) {
			PlayerPrefs.SetString(keyValues[i], keyValues[i + 1]);
		}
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
}
