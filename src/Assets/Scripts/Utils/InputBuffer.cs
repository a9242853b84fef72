using UnityEngine;

/// A ring buffer of the last positions of a press: the latest, the one before and the oldest, and the
/// horizontal movement over the last samples (for flicks and swipes).
public class InputBuffer
{
	private Vector3[] _samples;
	private int _count;
	private int _index;

	public InputBuffer (int size)
	{
		_samples = new Vector3[size];
	}

	public Vector3 current {
		get { return Get(0); }
	}

	public Vector3 last {
		get { return Get(1); }
	}

	public Vector3 first {
		get { return Get(_count - 1); }
	}

	public void Clear ()
	{
		_count = 0;
		_index = 0;
	}

	public void Capture (Vector3 p)
	{
		_index = (_index + 1) % _samples.Length;
		_samples[_index] = p;
		_count = Mathf.Min(_count + 1, _samples.Length);
	}

	/// Horizontal movement per sample over the last n samples, positive to the right
	public float SampleX (int n)
	{
		n = Mathf.Min(n, _count - 1);
		return n > 0 ? (current.x - Get(n).x) / n : 0;
	}

	// The sample `back` captures before the latest
	private Vector3 Get (int back)
	{
		if (_count == 0) {
			return Vector3.zero;
		}
		back = Mathf.Clamp(back, 0, _count - 1);
		return _samples[(_index - back + _samples.Length) % _samples.Length];
	}
}
