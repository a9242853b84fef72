// Stand-in for UnityEngine (Unity 4): Application, Debug, Time, Input, Screen, PlayerPrefs, LayerMask and the attributes. Not Unity; a small working replacement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return StandIn.IsWebPlayer; } }
		public static string absoluteURL { get { return StandIn.AbsoluteURL ?? ""; } }
		// Only the hosts of StandIn.HostMap can be reached.
		public static NetworkReachability internetReachability { get { return StandIn.HostMap.Count > 0 ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; } }

		// The web page's part is printed.
		public static void ExternalEval(string script) { Console.Out.WriteLine("[ExternalEval] " + script); }
		public static void ExternalCall(string functionName, params object[] args) { Console.Out.WriteLine("[ExternalCall] " + functionName + "(" + string.Join(", ", args) + ")"); }
		/// <summary>
		/// Unity opens the URL in a browser; this stub only prints it.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("[OpenURL] " + url); }
		/// <summary>
		/// A Unity standalone player closes here; this stub only sets a flag.
		/// </summary>
		public static void Quit() { StandIn.QuitRequested = true; }
		// Scenes are built in code, so the loaded scene adds nothing: the current one unloads.
		public static void LoadLevel(string name) { Engine.Unload(); }
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { Console.Out.WriteLine("[Warning] " + message); }
		public static void LogError(object message) { Console.Out.WriteLine("[Error] " + message); }
		internal static void LogException(Exception e) { Console.Out.WriteLine("[Error] " + e); }
		// Nothing is drawn by the stand-in.
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public static class Time
	{
		internal static double s_time;
		public static float time { get { return (float)s_time; } }
		public static float deltaTime { get; internal set; }
		/// <summary>
		/// Unity counts real seconds here, unaffected by time scale; this stub returns the same
		/// value as Time.time.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_time; } }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public struct Touch
	{
		internal Vector2 _position;
		public Vector2 position { get { return _position; } }
	}

	// Set by StandIn.SetMouse / PressKey; the up flag and the keys hold for the one frame that follows the change.
	public static class Input
	{
		internal static Vector3 s_mouse;
		internal static bool s_held, s_up, s_nextUp;
		internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_nextKeys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return s_mouse; } }
		/// <summary>
		/// Only button 0 is ever reported here, while Unity also answers for buttons 1 and 2;
		/// GetMouseButtonUp below does the same.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_held; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_up; }
		public static bool GetKeyUp(KeyCode key) { return s_keys.Contains(key); }
		/// <summary>
		/// No touches are ever reported, unlike Unity on a touch device.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }

		internal static void BeginFrame()
		{
			s_up = s_nextUp;
			s_nextUp = false;
			s_keys.UnionWith(s_nextKeys);
			s_nextKeys.Clear();
		}

		internal static void EndFrame()
		{
			s_up = false;
			s_keys.Clear();
		}

		internal static void Clear()
		{
			EndFrame();
			s_nextUp = s_held = false;
			s_nextKeys.Clear();
			s_mouse = Vector3.zero;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		internal static int s_width = 1024, s_height = 768;
		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		/// <summary>
		/// Fixed at 96 in this stub; Unity reports the device's value, or 0 when it is unknown.
		/// </summary>
		public static float dpi { get { return 96f; } }
		public static Resolution currentResolution { get { return new Resolution { width = s_width, height = s_height }; } }
	}

	// Kept in memory and, when StandIn.PrefsFile is set, in that file (written on every change).
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return s_values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { object v; return s_values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { object v; return s_values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt(string key, int value) { s_values[key] = value; Save(); }
		public static void SetString(string key, string value) { s_values[key] = value ?? ""; Save(); }
		public static void DeleteKey(string key) { if (s_values.Remove(key)) Save(); }

		public static void Save()
		{
			if (StandIn.PrefsFile == null) return;
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> e in s_values) d[e.Key] = (e.Value is int ? "i:" : "s:") + e.Value;
			File.WriteAllText(StandIn.PrefsFile, JsonSerializer.Serialize(d));
		}

		internal static void Load(string file)
		{
			s_values.Clear();
			if (file == null || !File.Exists(file)) return;
			foreach (KeyValuePair<string, string> e in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)))
				s_values[e.Key] = e.Value.StartsWith("i:") ? (object)int.Parse(e.Value.Substring(2)) : e.Value.Substring(2);
		}

		internal static void Clear() { s_values.Clear(); }
	}

	public struct LayerMask
	{
		static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Game", "GameGUI", "GameGUIFront", "View", "Overlay", "Tutorial" };
		public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(s_names, layerName); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}
}
