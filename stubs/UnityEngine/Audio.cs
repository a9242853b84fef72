// Stand-in for UnityEngine (Unity 4): AudioClip, AudioSource, AudioListener. Not Unity; a small working replacement.
// No sound is made: a source knows which clip it plays and where it is in it, following Time.time.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		private float _length = 1f;

		public float length { get { return _length; } }
		public int frequency { get { return 44100; } }
		public int samples { get { return (int)(_length * frequency); } }
	}

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		private AudioClip _clip;
		private bool _playing;
		private float _position;   // seconds into the clip at _anchor
		private float _anchor;     // Time.time from which the position advances
		private float _pitch = 1f, _volume = 1f;

		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
		public float pitch { get { return _pitch; } set { Advance(); _pitch = value; } }

		public AudioClip clip
		{
			get { return _clip; }
			set { if (value != _clip) { Stop(); _clip = value; } }
		}

		public bool isPlaying { get { Advance(); return _playing; } }

		public float time
		{
			get { Advance(); return _position; }
			set { Advance(); _position = _clip != null ? Mathf.Clamp(value, 0f, _clip.length) : 0f; }
		}

		public int timeSamples
		{
			get { return _clip != null ? (int)(time * _clip.frequency) : 0; }
			set { time = _clip != null ? (float)value / _clip.frequency : 0f; }
		}

		public void Play() { PlayDelayed(0f); }

		// Starts (after delay seconds) from the current position; the clip's name goes into StandIn.SoundsStarted.
		public void PlayDelayed(float delay)
		{
			if (_clip == null) return;
			Advance();
			_playing = true;
			_anchor = Time.time + Mathf.Max(0f, delay);
			StandIn.SoundsStarted.Add(_clip.name);
		}

		public void Stop() { _playing = false; _position = 0f; }

		// Where the play head is now; a clip that is not looping stops at either end and rewinds.
		private void Advance()
		{
			if (!_playing || _clip == null) return;
			float now = Time.time;
			if (now <= _anchor) return;
			float p = _position + (now - _anchor) * _pitch, len = _clip.length;
			_anchor = now;
			if (loop) _position = len > 0f ? Mathf.Repeat(p, len) : 0f;
			else if (p >= len || p < 0f) Stop();
			else _position = p;
		}
	}
}
