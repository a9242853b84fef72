// Stand-in for UnityEngine (Unity 4): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, coroutines and the scene they live in. Not Unity; a small working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal bool _destroyed;
		int _id = ++s_nextId;
		string _name = "";

		public string name
		{
			// Reading the name of a destroyed object still gives the stored name here, whereas
			// Unity throws when a destroyed object's name is read.
			get { Component c = this as Component; return c == null ? _name : c._go != null ? c._go._name : null; }
			set { Component c = this as Component; if (c != null) c._go._name = value; else _name = value; }
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		/// <summary>
		/// Equals here is plain reference equality, so a destroyed object never equals null through
		/// it. Unity's Equals compares as its == operator does.
		/// </summary>
		public override bool Equals(object o) { return base.Equals(o); }
		public override int GetHashCode() { return _id; }

		internal static bool IsNull(Object o) { return (object)o == null || o._destroyed; }
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// Copies the hierarchy of a GameObject/Component (or a plain asset); the clone gets Awake/OnEnable when active.
		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original)._go : null);
			if (src == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy._id = ++s_nextId;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = Engine.CloneTree(src, null, map);
			root.name = src.name + "(Clone)";
			root._transform._localPosition = src._transform.position;
			root._transform._localRotation = src._transform.rotation;
			foreach (KeyValuePair<Object, Object> e in map)
				if (e.Key is Component && !(e.Key is Transform)) Engine.CopyFields(e.Key, e.Value, map);
			Engine.RefreshTree(root._transform);
			return map[original];
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		// The object (a root) stays when a scene is loaded (Application.LoadLevel).
		public static void DontDestroyOnLoad(Object target) { (target as GameObject ?? ((Component)target)._go)._keep = true; }

		public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType(typeof(T)) as T; }
		public static Object FindObjectOfType(Type type) { foreach (Object o in Engine.FindAll(type)) return o; return null; }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Engine.FindAll(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true, _scene, _placeholder, _keep;

		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool scene)
		{
			this.name = name ?? "New Game Object";
			_scene = scene;
			Engine.objects.Add(this);
			_transform = (Transform)Engine.Create(this, typeof(Transform));
		}

		public Transform transform { get { return _transform; } }
		/// <summary>
		/// Any int is kept as the layer here. Unity accepts only 0 to 31 and logs an error for
		/// other values.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
		/// in its tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _scene && !_destroyed && ActiveChain; } }
		internal bool ActiveChain { get { return _activeSelf && (_transform._parent == null || _transform._parent._go.ActiveChain); } }
		internal bool InPlaceholder { get { for (Transform t = _transform; (object)t != null; t = t._parent) if (t._go._placeholder) return true; return false; } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy) Engine.RefreshTree(_transform);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (Get(r.type) == null) AddComponent(r.type);
			Component c = Engine.Create(this, type);
			if (InPlaceholder) Placeholders.Fill(c);
			Engine.Refresh(c);
			return c;
		}

		internal Component Get(Type type)
		{
			foreach (Component c in _components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		// On a placeholder object a missing concrete component is what the prefab would have held: it is added.
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			Component c = Get(type);
			if (c == null && !_destroyed && !type.IsAbstract && typeof(Component).IsAssignableFrom(type) && InPlaceholder) c = AddComponent(type);
			return c;
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			List<Component> list = new List<Component>();
			Collect(typeof(T), false, list, true);
			if (list.Count == 0 && ActiveChain && InPlaceholder) return GetComponent<T>();
			return list.Count > 0 ? (T)list[0] : null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			List<Component> list = new List<Component>();
			Collect(typeof(T), includeInactive, list, false);
			T[] result = new T[list.Count];
			for (int i = 0; i < result.Length; i++) result[i] = (T)list[i];
			return result;
		}

		void Collect(Type type, bool includeInactive, List<Component> list, bool first)
		{
			if (!includeInactive && !ActiveChain) return;
			foreach (Component c in _components)
				if (type.IsInstanceOfType(c)) { list.Add(c); if (first) return; }
			foreach (Transform t in _transform._children)
			{
				t._go.Collect(type, includeInactive, list, first);
				if (first && list.Count > 0) return;
			}
		}

		// Calls the named method on every MonoBehaviour of this (active) object, with the value if it takes one.
		public void SendMessage(string methodName) { SendMessage(methodName, null); }
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			if (activeInHierarchy)
				foreach (Component c in _components.ToArray())
				{
					MethodInfo m = c is MonoBehaviour ? Engine.FindMethod(c.GetType(), methodName, true) : null;
					if (m == null) continue;
					received = true;
					ParameterInfo[] ps = m.GetParameters();
					object arg = ps.Length == 0 ? null : value is IConvertible && !ps[0].ParameterType.IsInstanceOfType(value) ? Convert.ChangeType(value, ps[0].ParameterType) : value;
					Engine.Call(c, m, ps.Length == 0 ? null : new object[] { arg });
				}
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			// A name containing '/' is compared whole against object names here. Unity's
			// GameObject.Find reads such a name as a path through the hierarchy.
			foreach (GameObject go in Engine.objects.ToArray()) if (go.activeInHierarchy && go.name == name) return go;
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined gives null in this stub, unlike Unity, which throws a
			// UnityException for it.
			foreach (GameObject go in Engine.objects.ToArray()) if (go.activeInHierarchy && go.tag == tag) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject _go;
		internal bool _awoken, _started, _live;

		public GameObject gameObject { get { return _go; } }
		public Transform transform { get { return _go._transform; } }
		public string tag { get { return _go.tag; } set { _go.tag = value; } }
		internal virtual bool IsEnabled { get { return true; } }

		public T GetComponent<T>() where T : Component { return _go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return _go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return _go.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName) { _go.SendMessage(methodName, null); }
		public void SendMessage(string methodName, object value) { _go.SendMessage(methodName, value); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set { if (_enabled == value) return; _enabled = value; Engine.Refresh(this); }
		}
		internal override bool IsEnabled { get { return _enabled; } }
	}

	// Unity messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnPreRender) are found by name, never declared here.
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		// By name, with one argument for the method (or none)
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value != null);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Engine.StartCoroutine(this, (IEnumerator)Engine.Call(this, m, m.GetParameters().Length == 1 ? new object[] { value } : null), methodName);
		}

		// As in Unity 4: by name stops only the coroutines started by name; by IEnumerator only that very enumerator.
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(c => c._owner == this && c._method == methodName); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(c => c._owner == this && c._routine == routine); }

		public void Invoke(string methodName, float time) { Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time }); }
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		// Setting the parent keeps the world position, rotation and scale, as Unity's setter does.
		public Transform parent
		{
			get { return _parent; }
			set
			{
				Transform p = value == null ? null : value;
				if (ReferenceEquals(p, _parent)) return;
				for (Transform t = p; (object)t != null; t = t._parent) if (t == this) throw new ArgumentException("A transform cannot be its own parent.");
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				bool was = _go.activeInHierarchy;
				if ((object)_parent != null) _parent._children.Remove(this);
				_parent = p;
				if ((object)p != null) p._children.Add(this);
				position = pos;
				rotation = rot;
				Vector3 ps = (object)p != null ? p.lossyScale : Vector3.one;
				_localScale = new Vector3(ps.x != 0f ? scale.x / ps.x : _localScale.x, ps.y != 0f ? scale.y / ps.y : _localScale.y, ps.z != 0f ? scale.z / ps.z : _localScale.z);
				if (was != _go.activeInHierarchy) Engine.RefreshTree(this);
			}
		}

		internal void Attach(Transform p)
		{
			_parent = p;
			p._children.Add(this);
		}

		internal void Detach()
		{
			if ((object)_parent != null) _parent._children.Remove(this);
			_parent = null;
		}

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)_parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale
		{
			get
			{
				if ((object)_parent == null) return _localScale;
				Vector3 p = _parent.lossyScale;
				return new Vector3(p.x * _localScale.x, p.y * _localScale.y, p.z * _localScale.z);
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return (object)_parent == null ? m : _parent.localToWorldMatrix * m;
			}
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 v = _localPosition + _localRotation * new Vector3(position.x * _localScale.x, position.y * _localScale.y, position.z * _localScale.z);
			return (object)_parent == null ? v : _parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 v = (object)_parent == null ? position : _parent.InverseTransformPoint(position);
			v = Quaternion.Inverse(_localRotation) * (v - _localPosition);
			return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
		}

		static float Div(float a, float b) { return b != 0f ? a / b : 0f; }

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) _localRotation = _localRotation * q;
			else rotation = q * rotation;
		}

		public int childCount { get { return _children.Count; } }
		// Under a placeholder object the children up to a missing index are what the prefab held: created blank.
		public Transform GetChild(int index)
		{
			while (index >= _children.Count && index >= 0 && _go.InPlaceholder) Placeholders.Child(this, "GameObject");
			// An index out of range outside a placeholder throws the list's
			// ArgumentOutOfRangeException here, where Unity throws a UnityException saying the
			// child is out of bounds.
			return _children[index];
		}
		public IEnumerator GetEnumerator() { for (int i = 0; i < _children.Count; i++) yield return _children[i]; }

		public Transform FindChild(string name) { return Find(name); }

		// Path parts separated by '/'; under a placeholder object a missing child is created blank.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t._children) if (c._go.name == part) { next = c; break; }
				if ((object)next == null)
				{
					if (!t._go.InPlaceholder) return null;
					next = Placeholders.Child(t, part);
				}
				t = next;
			}
			return t;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal string _method;
		internal object _wait;
		internal float _until;
		internal int _frame;
		internal bool _done;
		internal Coroutine _waiter;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// The scene: every GameObject (scene objects and assets), messages, coroutines, invokes and pending destroys.
	internal static class Engine
	{
		internal class Invocation { public MonoBehaviour owner; public string method; public float due; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		internal static int frame;
		static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static readonly HashSet<string> s_standIns = new HashSet<string> { "UnityEngine", "HOTween", "tk2d", "GoogleUniversalAnalytics" };
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static bool IsStandIn(Type t) { return s_standIns.Contains(t.Assembly.GetName().Name); }

		internal static void Clear()
		{
			// As when Unity unloads the scene: OnDisable and OnDestroy, so static event handlers are taken off
			foreach (GameObject go in objects.ToArray())
				if (!go._destroyed && go._transform.parent == null) DestroyNow(go);
			foreach (GameObject go in objects)
			{
				go._destroyed = true;
				foreach (Component c in go._components) c._destroyed = true;
			}
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroys.Clear();
			frame = 0;
		}

		// Instance method by name (any visibility, inherited); parameterless, or with one parameter when allowed.
		internal static MethodInfo FindMethod(Type type, string name, bool oneArg)
		{
			MethodInfo m;
			if (s_methods.TryGetValue((type, name, oneArg), out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(All))
					if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length <= (oneArg ? 1 : 0)) { m = mi; break; }
			s_methods[(type, name, oneArg)] = m;
			return m;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			if (m == null) return null;
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal static void Send(Component c, string message) { Call(c, FindMethod(c.GetType(), message, false), null); }

		internal static Component Create(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c._go = go;
			go._components.Add(c);
			return c;
		}

		// Brings a component's Awake / OnEnable / OnDisable up to date with its object's state.
		internal static void Refresh(Component c)
		{
			GameObject go = c._go;
			if (c._destroyed || go == null || !go._scene || go._destroyed) return;
			bool active = go.activeInHierarchy;
			if (active && !c._awoken)
			{
				c._awoken = true;
				Send(c, "Awake");
				active = go.activeInHierarchy && !c._destroyed;
			}
			bool live = active && c.IsEnabled;
			if (live != c._live)
			{
				c._live = live;
				Send(c, live ? "OnEnable" : "OnDisable");
			}
			if (!active) StopCoroutines(r => r._owner == c);
		}

		internal static void RefreshTree(Transform t)
		{
			foreach (Component c in t._go._components.ToArray()) Refresh(c);
			foreach (Transform ch in t._children.ToArray()) RefreshTree(ch);
		}

		internal static List<Component> Live()
		{
			List<Component> list = new List<Component>();
			foreach (GameObject go in objects)
				if (go._scene && !go._destroyed)
					foreach (Component c in go._components) if (c._live) list.Add(c);
			return list;
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
				{
					if (type.IsInstanceOfType(go)) yield return go;
					foreach (Component c in go._components.ToArray()) if (type.IsInstanceOfType(c)) yield return c;
				}
		}

		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o)) return;
			GameObject go = o as GameObject;
			Component comp = o as Component;
			if (go != null)
			{
				foreach (Transform ch in go._transform._children.ToArray()) DestroyNow(ch._go);
				foreach (Component c in go._components.ToArray()) Kill(c);
				go._transform.Detach();
				go._destroyed = true;
			}
			else if (comp is Transform) Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
			else if (comp != null)
			{
				Kill(comp);
				comp._go._components.Remove(comp);
			}
			else o._destroyed = true;
		}

		static void Kill(Component c)
		{
			if (c._live)
			{
				c._live = false;
				Send(c, "OnDisable");
			}
			if (c._awoken) Send(c, "OnDestroy");
			c._destroyed = true;
			StopCoroutines(r => r._owner == c);
			invokes.RemoveAll(i => i.owner == c);
		}

		// Loading a scene: the root objects not kept with DontDestroyOnLoad go at the end of the frame.
		internal static void Unload()
		{
			foreach (GameObject go in objects.ToArray())
				if (go._scene && !go._keep && (object)go._transform._parent == null) Object.Destroy(go);
		}

		// Runs the timed and end-of-frame destroys that are due.
		internal static void DestroyDue()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<Object> due = new List<Object>();
				destroys.RemoveAll(e => { if (e.Value > Time.time) return false; due.Add(e.Key); return true; });
				if (due.Count == 0) break;
				foreach (Object o in due) DestroyNow(o);
			}
			objects.RemoveAll(g => g._destroyed);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!owner._go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { _owner = owner, _routine = routine, _method = method };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			coroutines.RemoveAll(c => { if (!match(c)) return false; c._done = true; return true; });
		}

		static void Step(Coroutine c)
		{
			c._frame = frame;
			bool more;
			try { more = c._routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c._done) return;
			if (!more)
			{
				c._done = true;
				coroutines.Remove(c);
				Coroutine w = c._waiter;
				if (w != null && !w._done && ReferenceEquals(w._wait, c)) Step(w);
				return;
			}
			c._wait = c._routine.Current;
			if (c._wait is WaitForSeconds) c._until = Time.time + ((WaitForSeconds)c._wait)._seconds;
			if (c._wait is Coroutine) ((Coroutine)c._wait)._waiter = c;
		}

		static bool Ready(Coroutine c)
		{
			object w = c._wait;
			if (w is WaitForSeconds) return Time.time >= c._until;
			if (w is Coroutine) return ((Coroutine)w)._done;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is WaitForEndOfFrame) return false;
			return c._frame < frame;
		}

		// A request in flight: frames then take real time, as they do in Unity, so simulated time does not outrun it.
		internal static bool WaitingForWWW()
		{
			return coroutines.Exists(c => !c._done && c._wait is WWW && !((WWW)c._wait).isDone);
		}

		// endOfFrame: only the coroutines waiting for WaitForEndOfFrame.
		internal static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c._done && (endOfFrame ? c._wait is WaitForEndOfFrame : Ready(c))) Step(c);
		}

		internal static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.due > Time.time || !invokes.Remove(i) || Object.IsNull(i.owner)) continue;
				MethodInfo m = FindMethod(i.owner.GetType(), i.method, false);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else Call(i.owner, m, null);
			}
		}

		// ---- Instantiate ----

		internal static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, true);
			go.layer = src.layer;
			go.tag = src.tag;
			go._activeSelf = src._activeSelf;
			go._placeholder = src._placeholder;
			map[src] = go;
			map[src._transform] = go._transform;
			Transform t = go._transform;
			t._localPosition = src._transform._localPosition;
			t._localRotation = src._transform._localRotation;
			t._localScale = src._transform._localScale;
			if ((object)parent != null) t.Attach(parent);
			foreach (Component c in src._components)
				if (!(c is Transform)) map[c] = Create(go, c.GetType());
			foreach (Transform ch in src._transform._children) CloneTree(ch._go, t, map);
			return go;
		}

		// Game types: public and [SerializeField] fields Unity would serialize; stand-in types: all their own fields.
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour) ((Behaviour)dst)._enabled = ((Behaviour)src)._enabled;
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				bool game = !IsStandIn(t);
				foreach (FieldInfo f in t.GetFields(All))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (game && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || !Serializable(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				}
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Assembly == typeof(Object).Assembly) return t.IsValueType;
			return !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static readonly MethodInfo s_clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// Objects inside the copied hierarchy are remapped; collections and [Serializable] values are copied.
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			Object uo = v as Object;
			if ((object)uo != null) { Object m; return map.TryGetValue(uo, out m) ? m : uo; }
			Type t = v.GetType();
			if (t.IsValueType || v is string || depth > 7) return v;
			Array a = v as Array;
			if (a != null)
			{
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null && (v is IList || v is IDictionary))
			{
				object r = Activator.CreateInstance(t);
				if (v is IList) foreach (object e in (IList)v) ((IList)r).Add(CopyValue(e, map, depth + 1));
				else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)r)[e.Key] = CopyValue(e.Value, map, depth + 1);
				return r;
			}
			if (!t.IsDefined(typeof(SerializableAttribute), false) || !t.IsClass) return v;
			object copy = s_clone.Invoke(v, null);
			for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
				foreach (FieldInfo f in b.GetFields(All))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}
}
