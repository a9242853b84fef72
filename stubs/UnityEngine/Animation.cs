// Stand-in for UnityEngine (Unity 4): legacy Animation, AnimationState, AnimationClip, ParticleSystem. Not Unity; a small working replacement.
// Nothing moves: an Animation knows its clips by name, which of them play and how far they are, following Time.time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueueMode { CompleteOthers, PlayNow }

	public class AnimationClip : Object
	{
		private float _length = 1f;
		public float length { get { return _length; } }
	}

	// Clips play once: at the end a state stops and rewinds, as with Unity's default wrap mode.
	[Serializable]
	public class AnimationState
	{
		private bool _enabled;
		private float _time, _anchor;
		private float _stopAt = float.PositiveInfinity, _startAt = float.PositiveInfinity;

		internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }

		public AnimationClip clip { get; private set; }
		public string name { get; private set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float speed { get; set; } = 1f;

		public bool enabled
		{
			get { Advance(); return _enabled; }
			set { Advance(); _enabled = value; _anchor = Time.time; _startAt = float.PositiveInfinity; }
		}

		public float time
		{
			get { Advance(); return _time; }
			set { Advance(); _time = value; _anchor = Time.time; }
		}

		internal void Rewind() { _enabled = false; _time = 0f; _stopAt = _startAt = float.PositiveInfinity; }
		internal void StopAfter(float fade) { Advance(); if (_enabled) _stopAt = Mathf.Min(_stopAt, Time.time + fade); }
		internal void StartAt(float at) { Advance(); _startAt = at; }
		internal float endTime { get { Advance(); return _enabled && speed > 0f ? Time.time + (length - _time) / speed : Time.time; } }

		internal void Start()
		{
			Advance();
			if (!_enabled) { _enabled = true; _anchor = Time.time; }
			_stopAt = _startAt = float.PositiveInfinity;
		}

		private void Advance()
		{
			float now = Time.time;
			if (!_enabled && _startAt <= now) { _enabled = true; _time = 0f; _anchor = _startAt; _startAt = float.PositiveInfinity; }
			if (!_enabled) return;
			float t = _time + (now - _anchor) * speed;
			_anchor = now;
			if (t >= length || t < 0f || _stopAt <= now)
			{
				float start = _startAt;
				Rewind();
				if (start <= now) { _startAt = start; Advance(); }
			}
			else _time = t;
		}
	}

	public class Animation : Behaviour
	{
		private readonly List<AnimationState> _states = new List<AnimationState>();
		private AnimationClip _clip;

		public bool playAutomatically { get; set; } = true;

		// The default clip; it is also one of the clips known by name. On a placeholder it is a blank clip named after the object.
		public AnimationClip clip
		{
			get { if (_clip == null && gameObject.InPlaceholder) clip = new AnimationClip { name = gameObject.name }; return _clip; }
			set { _clip = value; if (value != null && _states.Find(s => s.name == value.name) == null) AddClip(value, value.name); }
		}

		// On a placeholder a clip asked for by name is what the prefab would have held: a blank one is added.
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state = _states.Find(s => s.name == name);
				if (state == null && gameObject.InPlaceholder) { AddClip(new AnimationClip { name = name }, name); state = _states[_states.Count - 1]; }
				return state;
			}
		}

		public bool isPlaying { get { return _states.Exists(s => s.enabled); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			_states.RemoveAll(s => s.name == newName);
			_states.Add(new AnimationState(clip, newName));
		}

		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }

		public bool Play() { return clip != null && Play(clip.name); }

		// Plays the clip and stops the others; a clip already playing is not rewound (as in Unity).
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
			foreach (AnimationState o in _states) if (o != s) o.Rewind();
			s.Start();
			return true;
		}

		public void CrossFade(string animation, float fadeLength)
		{
			AnimationState s = this[animation];
			if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return; }
			foreach (AnimationState o in _states) if (o != s) o.StopAfter(fadeLength);
			s.Start();
		}

		// Adds the clip on top of what plays.
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = this[animation];
			if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return; }
			s.Start();
		}

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState s = this[animation];
			if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be queued because it couldn't be found!"); return null; }
			float at = Time.time;
			if (queue == QueueMode.CompleteOthers) foreach (AnimationState o in _states) at = Mathf.Max(at, o.endTime);
			if (at <= Time.time) s.Start(); else s.StartAt(at);
			return s;
		}

		public void Stop() { foreach (AnimationState s in _states) s.Rewind(); }

		// Applies the current state to the object; nothing to pose here.
		public void Sample() { }
	}

	public class ParticleSystem : Component
	{
		private bool _playing;
		private float _time, _anchor;

		public Color startColor { get; set; } = Color.white;
		public float playbackSpeed { get; set; } = 1f;
		public bool isPlaying { get { return _playing; } }
		public float time { get { return _playing ? _time + (Time.time - _anchor) * playbackSpeed : _time; } }

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			return withChildren ? (IEnumerable<ParticleSystem>)GetComponentsInChildren<ParticleSystem>() : new[] { this };
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem p in Systems(withChildren)) if (!p._playing) { p._playing = true; p._anchor = Time.time; }
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem p in Systems(withChildren)) { p._playing = false; p._time = 0f; }
		}

		public void Clear(bool withChildren) { }

		// Fast-forwards t seconds and pauses there.
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (ParticleSystem p in Systems(withChildren)) { p._time = (restart ? 0f : p.time) + t; p._playing = false; }
		}
	}
}
