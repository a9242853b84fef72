// Stand-in for UnityEngine (Unity 4): StandIn, the control of the stand-in engine (frames, input, screen, prefs, placeholder prefabs) for the Player and the tests. Not Unity; a small working replacement.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class StandIn
	{
		static string s_resources, s_prefsFile;
		static Dictionary<string, string> s_hosts;

		// Raised by Reset so the other stand-ins clear their statics.
		public static event Action OnReset;
		// Raised once per frame with its dt, after LateUpdate.
		public static event Action<float> OnFrame;

		public static bool IsWebPlayer { get; set; }
		public static string AbsoluteURL { get; set; }
		public static bool QuitRequested { get; set; }
		public static List<string> SoundsStarted { get; } = new List<string>();

		public static string ResourcesPath
		{
			get { return s_resources ?? (s_resources = FindResources()); }
			set { s_resources = value; }
		}

		// Setting it loads the prefs from that file; every change is written back. null: memory only.
		public static string PrefsFile
		{
			get { return s_prefsFile; }
			set { s_prefsFile = value; PlayerPrefs.Load(value); }
		}

		// URL host -> "127.0.0.1:PORT"; filled from STANDIN_HOSTS="host1=127.0.0.1:8123,host2=...".
		public static Dictionary<string, string> HostMap
		{
			get
			{
				if (s_hosts != null) return s_hosts;
				s_hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (string pair in (Environment.GetEnvironmentVariable("STANDIN_HOSTS") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0) s_hosts[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
				}
				return s_hosts;
			}
		}

		static string FindResources()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string p = Path.Combine(d.FullName, "src", "Assets", "Resources");
					if (Directory.Exists(p)) return p;
				}
			return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets", "Resources");
		}

		// Every object is destroyed (with OnDisable/OnDestroy, as when the scene unloads); input, prefs (PrefsFile back to null), prefabs, sounds, quit and caches cleared.
		// The clock runs on: the game's statics stay, and times they keep (MenuAudio's loop start) must not lie ahead.
		public static void Reset()
		{
			Engine.Clear();
			Time.deltaTime = 0f;
			Input.Clear();
			s_prefsFile = null;
			PlayerPrefs.Clear();
			Resources.s_prefabs.Clear();
			Resources.s_cache.Clear();
			SoundsStarted.Clear();
			QuitRequested = false;
			s_hosts = null;
			if (OnReset != null) OnReset();
		}

		public static void Frame(float dt = 1f / 60f)
		{
			// What the Player or a test did between frames happened in the last frame: its destroys are due
			Engine.DestroyDue();
			Engine.frame++;
			Time.s_time += dt;
			Time.deltaTime = dt;
			Input.BeginFrame();
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (Component c in Engine.Live())
					if (c._live && !c._started) { c._started = any = true; Engine.Send(c, "Start"); }
				if (!any) break;
			}
			Message("Update");
			if (Engine.WaitingForWWW()) System.Threading.Thread.Sleep((int)(dt * 1000));
			Engine.RunCoroutines(false);
			Engine.RunInvokes();
			Message("LateUpdate");
			if (OnFrame != null) OnFrame(dt);
			foreach (Component c in Engine.Live())
				if (c is Camera)
					foreach (Component m in c._go._components.ToArray()) if (m._live) Engine.Send(m, "OnPreRender");
			Engine.RunCoroutines(true);
			Engine.DestroyDue();
			Input.EndFrame();
		}

		static void Message(string name)
		{
			foreach (Component c in Engine.Live()) if (c._live && c._started) Engine.Send(c, name);
		}

		public static void Run(float seconds)
		{
			double end = Time.s_time + seconds - 1e-6;
			do Frame(); while (Time.s_time < end);
		}

		public static void RegisterPrefab(string path, Type componentType)
		{
			Resources.s_prefabs[path] = componentType;
			Resources.s_cache.Remove(typeof(GameObject).FullName + ":" + path);
		}

		public static void SetScreen(int w, int h)
		{
			Screen.s_width = w;
			Screen.s_height = h;
		}

		public static void SetMouse(float x, float y, bool held)
		{
			Input.s_mouse = new Vector3(x, y, 0f);
			if (!held && Input.s_held) Input.s_nextUp = true;
			Input.s_held = held;
		}

		public static void PressKey(KeyCode k) { Input.s_nextKeys.Add(k); }
	}
}
