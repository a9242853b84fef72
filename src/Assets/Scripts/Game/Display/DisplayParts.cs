using System.Collections.Generic;
using UnityEngine;

/// Marks an element that has information to send: while playing, the HighlightRenderer pulses at it in turn.
public class Highlight : MonoBehaviour {
	private GameDisplay _display;

	public Color color { get; private set; }
	public bool IsPlaying { get; private set; }

	public void Setup(GameDisplay display) {
		_display = display;
	}

	public void Play(Color color, bool active, float delay = 0) {
		this.color = color;
		IsPlaying = active;
		_display.highlights.ToggleActive(this, active);
	}

	public void Stop() {
		IsPlaying = false;
		if (_display != null) {
			_display.highlights.ToggleActive(this, false);
		}
	}

	protected void OnDestroy() {
		Stop();
	}
}

/// The ring (or square, for receivers) around an element in GUI space: dimmed when the element cannot take
/// the signal being dragged, filled when the element is full.
public class HaloDisplay : MonoBehaviour {
	private Transform _target;
	private GameDisplay _display;

	public Color color { get; set; }

	public void Setup(Transform target, Color color, GameDisplay display, bool square) {
		_target = target;
		_display = display;
		this.color = color;
		Rebuild(square);
	}

	public void Rebuild(bool square) {
	}

	public void ToggleAvailable(bool available) {
	}

	public void ToggleFilled(bool filled, bool prewarm = false) {
	}

	protected void LateUpdate() {
		if (_target != null) {
			transform.position = _display.GetGUIPosition(_target.position);
		}
	}
}

/// The broadcast range of a RadialTransmitter, with its outgoing Cell signals.
public class RadiusDisplay : MonoBehaviour {
	public float radius { get; set; }

	public void Setup(GameDisplay display, Color color, float radius) {
		this.radius = radius;
	}

	public void EnableGrow() {
	}

	public void DisableGrow() {
	}

	public void Pulse(bool grew, List<Signal> outgoing) {
	}

	public void SetOutgoing(List<Signal> outgoing) {
	}
}

/// The model of an information packet, in its group's colour; it flickers while resting at a base station.
public class InformationPacketModel : MonoBehaviour {
	public Color32 color { get; set; }

	public void Setup(GameDisplay display, Color color) {
		this.color = color;
	}

	public void ToggleFlicker(bool on) {
	}
}

/// One cube of a receiver's capacity meter: fill is 1 when that unit of information has arrived.
public class ReceiverCube : MonoBehaviour {
	private Matrix4x4 _matrix = Matrix4x4.identity;

	public float fill { get; set; }

	public Matrix4x4 GetMatrix() {
		return _matrix;
	}

	protected void Update() {
		_matrix = transform.localToWorldMatrix;
	}
}
