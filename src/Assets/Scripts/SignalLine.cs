/*
 * Draws a dragged signal as a textured strip shaped by a rope of sixteen 2D rigidbodies joined by
 * fifteen distance joints, with both end points kinematic. Each Draw pins the ends to the
 * game-space equivalents of the given GUI points and sets joint lengths and gravity from how much
 * the gap changed. It also applies impulses when a target is gained or lost, then rebuilds the
 * strip mesh from the rigidbody positions and submits it with Graphics.DrawMesh. Setup must run
 * first, because Draw does nothing while no signal type is set. Stop without a connection tweens
 * recoil from 1 to 0, redrawing the line as it shrinks back to its start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

public class SignalLine
{

	private float _frameWidth = 0.0f;
	private float _frameRadius = 0.0f;

	private GameDisplay _display = null;
	private float _position = 0.0f;
	private SignalTypeVO _vo = null;
	private bool _isWave = false;

	private bool _hasTarget = false;
	private bool _hasStarted = false;
	private float _recoil = 0.0f;
	/// <summary>
	/// GUI-space ends and colour from the last non-recoil Draw. _cachedFromGame is the game-space
	/// start.
	/// </summary>
	private Vector3 _cachedFrom;
	private Vector3 _cachedFromGame;
	private Vector3 _cachedTo;
	private Color _cachedColor;

	private List<Rigidbody2D> _points;
	private List<DistanceJoint2D> _joints;

	private Rigidbody2D _pointStart;
	private Rigidbody2D _pointEnd;
	private InputBuffer _buffer;

	private Mesh _mesh;
	private Material _material;

	private Vector3 _shift;

	public float length { get; private set; }
	public float recoil
	{
		get { return _recoil; }
		set
		{
			_recoil = value;
			// Recoil 1 draws the full line, 0.5 draws half of it and 0 collapses it onto the
			// start.
			Vector3 from = Vector3.Lerp(_cachedFrom, _cachedTo, _recoil);
			Vector3 secondLast = _points[_points.Count - 2].position;

			// If the second-last point lies inside the halo radius around the start, it is pushed
			// out onto that circle so the drag particles stay outside the halo.
			if (Vector2.Distance(secondLast, _cachedFromGame) < GameDefs.kHaloRadiusW)
			{
				float a = Mathf.Atan2(secondLast.y - _cachedFromGame.y, secondLast.x - _cachedFromGame.x);
				secondLast = _cachedFromGame + new Vector3(Mathf.Cos(a) * GameDefs.kHaloRadiusW, Mathf.Sin(a) * GameDefs.kHaloRadiusW, 0.0f);
			}

			// recoiling=true keeps the cached ends intact and prevents Draw from calling Start.
			Draw(_cachedFrom, from, _cachedColor, false, true);

			particlesDrag.MoveTo(_display.GetGUIPosition(secondLast, false));
		}
	}
	public ParticleSignalDrag particlesDrag { get; set; }

	public SignalLine(GameDisplay display)
	{
		_display = display;

		_mesh = new Mesh();
		_buffer = new InputBuffer(5);

		_frameWidth = _display.GetGUIPixelLength(SignalRenderer.kFramesWidth);
		_frameRadius = _display.GetGUIPixelLength(7.0f);

		_points = new List<Rigidbody2D>();
		_joints = new List<DistanceJoint2D>();

		Rigidbody2D previous = null;

		for (int i = 0, count = 16; i < count; i++)
		{

			Rigidbody2D rb = CreatePoint(i, i == 0 || i == count - 1);
			_points.Add(rb);

			if (i == 0) { _pointStart = rb; }
			else if (i == count - 1) { _pointEnd = rb; }

			if (previous != null)
			{
				_joints.Add(CreateJoint(previous, rb));
			}

			previous = rb;
		}

		// One strip cross-section for each point except the last gives 15 sections: 30 vertices
		// and 14 quads of 6 indices, 84 in total.
		int length = _points.Count - 1;
		ps = new Vector3[length];
		vertices = new Vector3[length * 2];
		triangles = new int[(length - 1) * 6];
		colors = new Color32[length * 2];
		uv = new Vector2[length * 2];

		int v = 2;
		int t = 0;
		for (int i = 1; i < length; i++)
		{
			// Each quad joins the vertex pair (v-2, v-1) to (v, v+1) with two triangles. The
			// indices never change, so they are built once here.
			triangles[t] = v - 2;
			triangles[t + 1] = v;
			triangles[t + 2] = v - 1;

			triangles[t + 3] = v;
			triangles[t + 4] = v + 1;
			triangles[t + 5] = v - 1;

			t += 6;
			v += 2;
		}

		particlesDrag = UtilsGeneric.InstantiateResource<ParticleSignalDrag>("Prefabs/Game/Display/PrefabFXSignalDragTip");
		particlesDrag.ToggleActive(false);
	}

	public void Setup(ITransmitter transmitter)
	{
		_isWave = transmitter.transmitterGroup == ElementGroup.Wave;
		// Picks the wave or line signal type and restarts the texture scroll.
		_vo = _isWave ? DataController.GetSignalForType("defaultWave") : DataController.GetSignalForType("defaultLine");
		_position = 0.0f;

		_material = _display.signals.material;
	}

	public void Destroy()
	{
		if (_mesh != null)
		{
			UnityEngine.Object.Destroy(_mesh);
			_mesh = null;
		}

		// Stops a running recoil tween before the mesh and points are destroyed.
		HOTween.Kill(this);

		for (int i = 0, count = _points.Count; i < count; i++)
		{
			// The joints live on the point objects and are destroyed with them.
			if (_points[i] != null) { UnityEngine.Object.Destroy(_points[i].gameObject); }
		}

		if (particlesDrag != null)
		{
			UnityEngine.Object.Destroy(particlesDrag.gameObject);
		}
	}

	public Vector3 Draw(Vector3 from, Vector3 to, Color color, bool hasTarget, bool recoiling = false)
	{
		if (_vo != null)
		{
			if (!recoiling)
			{
				_cachedFrom = from;
				_cachedTo = to;
				_cachedColor = color;
			}

			from.z = -20.0f + (-20.0f - _display.cameraGame.transform.position.z);
			to.z = from.z;

			// Extends the end by 10% of the span: from (0,0) to (100,0) becomes (110,0).
			float a = Vector2.Distance(from, to) * 0.1f;
			float b = Mathf.Atan2(to.y - from.y, to.x - from.x);
			to += new Vector3(Mathf.Cos(b) * a, Mathf.Sin(b) * a, 0.0f);

			Vector3 start = _display.GetGamePosition(from);
			Vector3 end = _display.GetGamePosition(to);

			_cachedFromGame = start;

			if (!_hasStarted && !recoiling) { Start(start); }

			_pointStart.position = start;
			_pointEnd.position = end;

			float lastDistance = Vector2.Distance(start, _buffer.current);
			float distance = Vector2.Distance(start, end);
			float dd = Mathf.Abs(distance - lastDistance);

			// _buffer.current is the end captured on the previous call. Interior points get
			// gravity only while the gap length is changing.
			bool pulling = dd > float.Epsilon;
			SetDistance(distance, pulling ? GameDefs.kLineGravityScale : 0.0f);

			if (hasTarget && !_hasTarget)
			{
				// When a target is first gained, interior points get an impulse along the
				// direction from _buffer.first to the end.
				Vector2 vel = (end - _buffer.first).normalized * GameDefs.kLineSnapVelocity;
				SetVelocity(vel);
			}
			else if (!hasTarget && _hasTarget)
			{
				// When the target is lost, interior points' velocities are cancelled.
				SetVelocity(Vector2.zero, true);
			}

			_hasTarget = hasTarget;
			_buffer.Capture(end);

			float angle = Mathf.Atan2(to.y - from.y, to.x - from.x);
			float n = _display.GetGUIPixelLength(SignalRenderer.kFrameOffset);
			// Lines are offset sideways by kFrameOffset, perpendicular to the drag direction.
			// Waves are not shifted.
			_shift = !_isWave ? new Vector3(Mathf.Cos(angle + (Mathf.PI * 0.5f)) * n, Mathf.Sin(angle + (Mathf.PI * 0.5f)) * n, 0.0f) : Vector3.zero;

			// Advances the texture scroll used by CreateLine.
			_position += _vo.speedStart * Time.deltaTime;

			// Create mesh line
			CreateLine(from, to, color);
			Graphics.DrawMesh(_mesh, Matrix4x4.identity, _material, GameDefs.kLayerGameGUI);
		}

		// The tip reported back is the second-last point, not the pinned end.
		return _display.GetGUIPosition(_points[_points.Count - 2].position, false);
	}

	Vector3[] ps;
	Vector3[] vertices;
	int[] triangles;
	Color32[] colors;
	Vector2[] uv;

	public void Start(Vector3 from)
	{
		// Kills any recoil tween, then collapses every point onto the start with zero velocity, no
		// gravity and 0.1 joint lengths.
		HOTween.Kill(this);
		_hasStarted = true;
		_hasTarget = false;

		for (int i = 0, count = _points.Count, c = _joints.Count; i < count; i++)
		{
			Rigidbody2D rb = _points[i];
			rb.velocity = Vector3.zero;
			rb.gravityScale = 0.0f;
			rb.position = from;

			if (i < c) { _joints[i].distance = 0.1f; }
		}

		_pointEnd.isKinematic = true;
	}

	public void Stop(bool connected)
	{
		if (!connected && _hasStarted)
		{
			recoil = 1.0f;
			// The duration scales with the drawn length and is clamped: 250 gives 0.25 s, 100
			// gives 0.15 s and 900 gives 0.4 s.
			float time = length / 1000.0f;
			time = Mathf.Clamp(time, 0.15f, 0.4f);
			HOTween.Kill(this);
			HOTween.To(this, time, new TweenParms()
				.Prop("recoil", 0)
				.Ease(EaseType.EaseInQuad));

			particlesDrag.Hide(time);
		}

		_buffer.Clear();
		// The next Draw after this calls Start again.
		_hasStarted = false;
	}

	private void SetDistance(float d, float g)
	{
		// 90% of the gap is split over 15 joints, so 150 caps each link at 9. Together the links
		// reach less than the distance between the pinned ends.
		d = d * 0.9f / _joints.Count;

		for (int i = 0, count = _points.Count - 1, c = _joints.Count; i < count; i++)
		{
			// Point 0 is skipped, and the loop ends before the last point, so neither kinematic
			// end receives gravity.
			if (i > 0) { _points[i].gravityScale = g; }
			if (i < c) { _joints[i].distance = d; }
		}
	}

	private void SetVelocity(Vector2 v, bool force = false)
	{
		for (int i = 1, count = _points.Count - 1; i < count; i++)
		{
			Rigidbody2D rb = _points[i];
			if (force)
			{
				// With mass 1, an impulse of minus the velocity brings each interior point to
				// rest. The two ends are excluded.
				rb.AddForce(-rb.velocity, ForceMode2D.Impulse);
			}
			else
			{
				rb.AddForce(v, ForceMode2D.Impulse);
			}
		}
	}

	private void CreateLine(Vector3 start, Vector3 end, Color32 color)
	{
		int count = _points.Count - 1;

		int u = 0;
		int f = _vo.frames[0];

		float length = 0.0f;

		Vector3 previous = _display.GetGUIPosition(_points[0].position, false);
		Vector3 last = Vector3.zero;
		
		for (int i = 0; i < count; i++)
		{
			Rigidbody2D a = _points[i + 1];
			Vector3 current = _display.GetGUIPosition(a.position, false);

			ps[i] = previous;

			previous.z = 10.0f;
			current.z = 10.0f;

			float angle = Mathf.Atan2(current.y - previous.y, current.x - previous.x) + (Mathf.PI * 0.5f);
			Vector3 shiftPerpendicular = new Vector3(Mathf.Cos(angle) * _frameRadius, Mathf.Sin(angle) * _frameRadius, 0.0f);

			// Two vertices per point, offset by _frameRadius on either side perpendicular to the
			// next segment, plus the line's sideways shift.
			vertices[u]     = _shift + previous + shiftPerpendicular;
			vertices[u + 1] = _shift + previous - shiftPerpendicular;

			colors[u] = color;
			colors[u + 1] = color;

			length += Vector2.Distance(previous, current);

			u += 2;
			previous = current;
		}

		// The texture repeats once per _frameWidth and scrolls with _position. With length 300,
		// frame width 30 and position 15, u runs from 10.5 at the start towards 0.5 at the end.
		float uo = -_position;
		// v0 and v1 bound row f of the atlas, counted from the top, each row kVH tall.
		float v0 = 1.0f - SignalRenderer.kVH * (f + 0.0f);
		float v1 = 1.0f - SignalRenderer.kVH * (f + 1.0f);
		float lu = uo < 0.0f ? 0.0f : uo;
		float lv = length;

		float delta0 = Mathf.Abs(lv - uo);
		float delta1 = Mathf.Abs(lu - uo);
		float uvLengthFactor = 1.0f;

		delta0 = uvLengthFactor * delta0 / _frameWidth;
		delta1 = uvLengthFactor * delta1 / _frameWidth;

		u = 0;
		float partialLength = 0.0f;
		for (int i = 0; i < count; i++)
		{
			Vector3 curr = ps[i];
			if (i > 0) { partialLength += Vector2.Distance(curr, last); }

			float percent = partialLength / length;
			float m = Mathf.Lerp(delta0, delta1, percent);

			uv[u]     = new Vector2(m, v0);
			uv[u + 1] = new Vector2(m, v1);

			last = curr;
			u += 2;
		}

		// Total GUI length of the strip, read by Stop to time the recoil.
		this.length = length;

		_mesh.Clear(false);
		_mesh.vertices = vertices;
		_mesh.triangles = triangles;
		_mesh.uv = uv;
		_mesh.colors32 = colors;
	}

	private Rigidbody2D CreatePoint(int index, bool isEnd)
	{
		GameObject go = new GameObject("point" + index);
		Rigidbody2D rb = go.AddComponent<Rigidbody2D>();

		// NeverSleep keeps the points responding to every change of joints and gravity.
		rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
		rb.gravityScale = isEnd ? 0.0f : GameDefs.kLineGravityScale;
		rb.drag = 0.0f;
		rb.angularDrag = 0.0f;
		rb.mass = 1.0f;
		rb.isKinematic = isEnd;

		return rb;
	}

	private DistanceJoint2D CreateJoint(Rigidbody2D from, Rigidbody2D to)
	{
		DistanceJoint2D dj = from.gameObject.AddComponent<DistanceJoint2D>();
		dj.collideConnected = false;
		dj.connectedBody = to;
		dj.distance = 0.1f;
		// maxDistanceOnly makes each joint a maximum only, so neighbouring points may come closer.
		dj.maxDistanceOnly = true;

		return dj;
	}
}
