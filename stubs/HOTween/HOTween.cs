// Stand-in for HOTween 1.x (Holoville): tweens the named fields and properties of a target over the frames of
// UnityEngine.StandIn, with ease, delay, loops, path and callbacks. Not HOTween; a small working replacement.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween.Core.Easing;
using Holoville.HOTween.Plugins;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInQuad, EaseOutQuad, EaseInOutQuad,
		EaseInCubic, EaseOutCubic,
		EaseInBack = 7, EaseOutBack
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum PathType
	{
		Linear
	}

	// The tween manager: every live tween, advanced once a frame by StandIn.OnFrame; cleared by StandIn.Reset.
	public class HOTween
	{
		private static readonly List<Tweener> _tweens = new List<Tweener>();

		static HOTween()
		{
			StandIn.OnFrame += Update;
			StandIn.OnReset += () => _tweens.Clear();
		}

		public static void Init(bool p_permanentInstance, bool p_renameInstanceToCountTweens, bool p_allowOverwriteManager)
		{
			// the static constructor has hooked the frames: nothing else to set up
		}

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			return Add(new Tweener(p_target, p_duration, p_parms, false));
		}

		// Tweens from the given values to the current ones; the target takes the given values at once.
		public static Tweener From(object p_target, float p_duration, TweenParms p_parms)
		{
			return Add(new Tweener(p_target, p_duration, p_parms, true));
		}

		public static int Kill(object p_target)
		{
			int count = 0;
			foreach (Tweener tween in _tweens.ToArray())
			{
				if (ReferenceEquals(tween.target, p_target))
				{
					tween.Kill();
					count++;
				}
			}
			return count;
		}

		public static int Kill(Tweener p_tweener)
		{
			if (p_tweener == null || !_tweens.Contains(p_tweener)) return 0;
			p_tweener.Kill();
			return 1;
		}

		public static bool IsTweening(object p_target)
		{
			return _tweens.Exists(t => ReferenceEquals(t.target, p_target));
		}

		private static Tweener Add(Tweener p_tweener)
		{
			_tweens.Add(p_tweener);
			return p_tweener;
		}

		internal static void Remove(Tweener p_tweener)
		{
			_tweens.Remove(p_tweener);
		}

		private static void Update(float dt)
		{
			foreach (Tweener tween in _tweens.ToArray())
			{
				if (!_tweens.Contains(tween)) continue; // killed by an earlier tween's callback
				try
				{
					if (!tween.Advance(dt)) _tweens.Remove(tween);
				}
				catch (Exception e)
				{
					_tweens.Remove(tween);
					Debug.LogError("HOTween: tween of " + tween.target + " stopped: " + (e is TargetInvocationException ? e.InnerException : e));
				}
			}
		}
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType easeType = EaseType.EaseOutQuad;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;
		internal TweenDelegate.TweenCallback onUpdate;

		// p_endVal: float, int, Vector2, Vector3, Color, Color32 or a PlugVector3Path
		public TweenParms Prop(string p_propName, object p_endVal)
		{
			props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			easeType = p_easeType;
			return this;
		}

		public TweenParms Delay(float p_delay)
		{
			delay = p_delay;
			return this;
		}

		// p_loops: how many times it plays (-1 = forever)
		public TweenParms Loops(int p_loops, LoopType p_loopType)
		{
			loops = p_loops;
			loopType = p_loopType;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
		{
			onCompleteWParms = p_function;
			onCompleteParms = p_funcParms;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function)
		{
			onUpdate = p_function;
			return this;
		}
	}

	public class TweenEvent
	{
		public readonly object[] parms;

		internal TweenEvent(object[] p_parms)
		{
			parms = p_parms;
		}
	}

	public class Tweener : ABSTweenComponent
	{
		// one tweened member: its accessor, start and end values, or a path
		private class PropTween
		{
			public MemberInfo member;
			public object start;
			public object end;
			public PlugVector3Path path;
		}

		internal readonly object target;
		private readonly float _duration;
		private readonly TweenParms _parms;
		private readonly bool _isFrom;
		private readonly List<PropTween> _props = new List<PropTween>();
		private float _time;
		private bool _started;

		internal Tweener(object p_target, float p_duration, TweenParms p_parms, bool p_isFrom)
		{
			target = p_target;
			_duration = p_duration;
			_parms = p_parms ?? new TweenParms();
			_isFrom = p_isFrom;
			if (_isFrom) Startup();
		}

		public override void Kill()
		{
			HOTween.Remove(this);
		}

		// Reads the members and their start values; a From tween swaps them and jumps to the given values.
		private void Startup()
		{
			_started = true;
			foreach (KeyValuePair<string, object> prop in _parms.props)
			{
				MemberInfo member = FindMember(target.GetType(), prop.Key);
				if (member == null)
				{
					Debug.LogWarning("HOTween: " + target.GetType().Name + " has no public field or property \"" + prop.Key + "\"");
					continue;
				}
				Type type = member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
				PropTween tween = new PropTween { member = member, start = GetValue(member) };
				tween.path = prop.Value as PlugVector3Path;
				if (tween.path != null)
					tween.path.Startup((Vector3)tween.start);
				else
					tween.end = ConvertTo(prop.Value, type);
				if (tween.path == null && tween.end == null)
				{
					Debug.LogWarning("HOTween: cannot tween " + type.Name + " \"" + prop.Key + "\" to " + prop.Value);
					continue;
				}
				if (_isFrom && tween.path == null)
				{
					object current = tween.start;
					tween.start = tween.end;
					tween.end = current;
					SetValue(member, tween.start);
				}
				_props.Add(tween);
			}
		}

		// Moves the tween dt seconds on; false once it is over (completed, or its target destroyed).
		internal bool Advance(float dt)
		{
			UnityEngine.Object unityTarget = target as UnityEngine.Object;
			if (target is UnityEngine.Object && unityTarget == null) return false;
			_time += dt;
			if (_time < _parms.delay) return true;
			if (!_started) Startup();

			float elapsed = _time - _parms.delay;
			int loops = _parms.loops == 0 ? 1 : _parms.loops;
			bool complete = loops > 0 && elapsed >= _duration * loops - 1e-4f; // frame times do not add up exactly
			int loop;
			float position;
			if (complete || _duration <= 0)
			{
				loop = loops > 0 ? loops - 1 : 0;
				position = 1f;
			}
			else
			{
				loop = (int)(elapsed / _duration);
				position = (elapsed - loop * _duration) / _duration;
			}
			if (_parms.loopType == LoopType.Yoyo && loop % 2 == 1) position = 1f - position;

			foreach (PropTween prop in _props)
			{
				if (prop.path != null)
					SetValue(prop.member, prop.path.GetPoint(Equations.Evaluate(prop.path.easeType, position)));
				else
					SetValue(prop.member, Lerp(prop.start, prop.end, Equations.Evaluate(_parms.easeType, position)));
			}
			if (_parms.onUpdate != null) _parms.onUpdate();
			if (!complete) return true;

			HOTween.Remove(this);
			if (_parms.onComplete != null) _parms.onComplete();
			if (_parms.onCompleteWParms != null) _parms.onCompleteWParms(new TweenEvent(_parms.onCompleteParms));
			return false;
		}

		private static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			for (; type != null; type = type.BaseType)
			{
				PropertyInfo property = type.GetProperty(name, flags);
				if (property != null && property.CanRead && property.CanWrite) return property;
				FieldInfo field = type.GetField(name, flags);
				if (field != null) return field;
			}
			return null;
		}

		private object GetValue(MemberInfo member)
		{
			return member is FieldInfo ? ((FieldInfo)member).GetValue(target) : ((PropertyInfo)member).GetValue(target, null);
		}

		private void SetValue(MemberInfo member, object value)
		{
			if (member is FieldInfo)
				((FieldInfo)member).SetValue(target, value);
			else
				((PropertyInfo)member).SetValue(target, value, null);
		}

		// The end value as the member's type (an int literal for a float member, a Color for a Color32...); null if it cannot be.
		private static object ConvertTo(object value, Type type)
		{
			if (value == null) return null;
			if (value.GetType() == type) return value;
			if (type == typeof(float) && value is IConvertible) return Convert.ToSingle(value);
			if (type == typeof(int) && value is IConvertible) return (int)Math.Round(Convert.ToDouble(value));
			if (type == typeof(Color32) && value is Color) return (Color32)(Color)value;
			if (type == typeof(Color) && value is Color32) return (Color)(Color32)value;
			if (type == typeof(Vector2) && value is Vector3) return (Vector2)(Vector3)value;
			if (type == typeof(Vector3) && value is Vector2) return (Vector3)(Vector2)value;
			return null;
		}

		// Unclamped interpolation (Back eases overshoot).
		private static object Lerp(object a, object b, float t)
		{
			if (a is float) return (float)a + ((float)b - (float)a) * t;
			if (a is int) return (int)Math.Round((int)a + ((int)b - (int)a) * t);
			if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * t;
			if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * t;
			if (a is Color) return (Color)a + ((Color)b - (Color)a) * t;
			Color32 from = (Color32)a, to = (Color32)b;
			return new Color32(LerpByte(from.r, to.r, t), LerpByte(from.g, to.g, t), LerpByte(from.b, to.b, t), LerpByte(from.a, to.a, t));
		}

		private static byte LerpByte(byte a, byte b, float t)
		{
			return (byte)Math.Max(0, Math.Min(255, Math.Round(a + (b - a) * t)));
		}
	}
}

namespace Holoville.HOTween.Core
{
	public abstract class ABSTweenComponent
	{
		public abstract void Kill();
	}

	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}
}

namespace Holoville.HOTween.Core.Easing
{
	// Robert Penner's equations, as HOTween uses them, on a normalised time 0..1 -> 0..1. After Linear each family of
	// ease types (Quad, Cubic, Back) takes three places, In, Out and InOut, whether it has all three or not.
	public static class Equations
	{
		public static float Evaluate(EaseType ease, float t)
		{
			if (ease == EaseType.Linear) return t;
			int family = ((int)ease - 1) / 3;
			int kind = ((int)ease - 1) % 3;
			if (kind == 0) return In(family, t);
			if (kind == 1) return 1f - In(family, 1f - t);
			return t < 0.5f ? In(family, 2f * t) * 0.5f : 1f - In(family, 2f - 2f * t) * 0.5f;
		}

		// The "in" curve of a family; Out(t) = 1 - In(1 - t), InOut joins both halves.
		private static float In(int family, float t)
		{
			if (family < 2) return (float)Math.Pow(t, family + 2);
			float s = 1.70158f;
			return t * t * ((s + 1) * t - s);
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	// A Vector3 moved along a path of straight segments at constant speed; the path starts from the current value
	// (added unless it is the first point).
	public class PlugVector3Path
	{
		internal readonly EaseType easeType;
		private readonly Vector3[] _points;
		private Vector3[] _polyline;
		private float[] _lengths;

		public PlugVector3Path(Vector3[] p_path, EaseType p_easeType, PathType p_type)
		{
			_points = p_path;
			easeType = p_easeType;
		}

		internal void Startup(Vector3 start)
		{
			List<Vector3> points = new List<Vector3>(_points);
			if (points.Count == 0 || points[0] != start) points.Insert(0, start);
			_polyline = points.ToArray();
			_lengths = new float[_polyline.Length];
			for (int i = 1; i < _polyline.Length; i++) _lengths[i] = _lengths[i - 1] + Vector3.Distance(_polyline[i - 1], _polyline[i]);
		}

		// The point at fraction t of the path's length.
		internal Vector3 GetPoint(float t)
		{
			float total = _lengths[_lengths.Length - 1];
			if (_polyline.Length == 1 || total <= 0f) return _polyline[t < 1f ? 0 : _polyline.Length - 1];
			float distance = Math.Max(0f, Math.Min(1f, t)) * total;
			int i = 1;
			while (i < _lengths.Length - 1 && _lengths[i] < distance) i++;
			float segment = _lengths[i] - _lengths[i - 1];
			float f = segment > 0f ? (distance - _lengths[i - 1]) / segment : 1f;
			return _polyline[i - 1] + (_polyline[i] - _polyline[i - 1]) * f;
		}
	}
}
