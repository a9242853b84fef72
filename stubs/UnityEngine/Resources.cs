// Stand-in for UnityEngine (Unity 4): Resources (TextAsset from text files) and the blank placeholders that stand for prefabs and art that are not written. Not Unity; a small working replacement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, Type> s_prefabs = new Dictionary<string, Type>();

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		// A text file gives a TextAsset; anything else missing gives a placeholder prefab or blank art, cached per path.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string file = null;
			foreach (string ext in new[] { ".xml", ".txt" })
				if (file == null && File.Exists(Path.Combine(StandIn.ResourcesPath, path + ext))) file = Path.Combine(StandIn.ResourcesPath, path + ext);
			if (file != null && type.IsAssignableFrom(typeof(TextAsset))) type = typeof(TextAsset);
			else if (type == typeof(TextAsset)) return null;
			else if (type == typeof(Object)) type = typeof(GameObject);
			string key = type.FullName + ":" + path;
			Object o;
			if (s_cache.TryGetValue(key, out o) && o != null) return o;
			string last = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(TextAsset)) o = new TextAsset { name = last, text = File.ReadAllText(file) };
			else if (type == typeof(GameObject)) { Type c; s_prefabs.TryGetValue(path, out c); o = Placeholders.Prefab(last, c); }
			else if (typeof(Component).IsAssignableFrom(type)) o = ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
			else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) o = Placeholders.Art(type, last);
			else return null;
			s_cache[key] = o;
			return o;
		}

		// Assets keep their identity; blank art holds no data to unload.
		public static void UnloadAsset(Object assetToUnload)
		{
			if (assetToUnload is GameObject || assetToUnload is Component) Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components");
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			List<string> gone = new List<string>();
			foreach (KeyValuePair<string, Object> e in s_cache) if (e.Value == null) gone.Add(e.Key);
			foreach (string k in gone) s_cache.Remove(k);
			return new AsyncOperation();
		}
	}

	// Blank objects, made on demand, for what is not written: a prefab (holding the component registered for its path),
	// art, a missing child of a placeholder, and the null inspector references of the game's components on a placeholder.
	internal static class Placeholders
	{
		static readonly Type[] s_art = { typeof(AudioClip), typeof(Material), typeof(Texture), typeof(Texture2D), typeof(AnimationClip), typeof(Mesh) };
		static int s_depth;

		internal static GameObject Prefab(string name, Type component)
		{
			GameObject go = new GameObject(name, false);
			go._placeholder = true;
			if (component != null) go.AddComponent(component);
			return go;
		}

		internal static Object Art(Type type, string name)
		{
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		internal static Transform Child(Transform parent, string name)
		{
			GameObject go = new GameObject(name, parent._go._scene);
			go._placeholder = true;
			go.layer = parent._go.layer;
			go._transform.Attach(parent);
			return go._transform;
		}

		// Null inspector references of the game's own fields get blank placeholders (arrays stay null).
		internal static void Fill(Component c)
		{
			if (s_depth >= 3) return;
			s_depth++;
			try
			{
				for (Type t = c.GetType(); t != null && !Engine.IsStandIn(t); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.GetValue(c) != null) continue;
						object v = Blank(f.FieldType, f.Name, c._go);
						if (v != null) f.SetValue(c, v);
					}
			}
			finally { s_depth--; }
		}

		static object Blank(Type type, string name, GameObject owner)
		{
			if (type == typeof(GameObject)) return Prefab(name, null);
			if (Array.IndexOf(s_art, type) >= 0) return Art(type, name);
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
			Transform child = owner._transform.Find(name);
			return type == typeof(Transform) ? child : child._go.GetComponent(type);
		}
	}
}
