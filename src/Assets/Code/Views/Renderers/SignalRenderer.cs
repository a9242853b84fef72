/*
 * Draws animated signal strips between points as one shared mesh of quads textured from a frame
 * atlas. Build fixes the total quad count. AllocateSignal hands out a per-signal record, reusing
 * released ones, and returns an index that ResetFinished and the UpdateSignal overloads use to
 * change position, colour, length or frame. Each Step advances every attached SignalDisplay, then
 * lays each signal's frames as consecutive quads scrolling from the end point back toward the
 * start, sets their atlas coordinates and marks the signal finished once its finish frame has
 * scrolled past the end. Render uploads the arrays only after Step has changed them.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

public class SignalRenderer : AbstractRenderer
{
	public const float kFrameOffset = 4.0f;
	public const float kFrameHeight = 14.0f;
	public const float kFramesWidth = 512.0f;
	public const float kFramesHeight = 256.0f;
	/// <summary>
	/// One frame row as a fraction of atlas height: 14 / 256 = 0.0546875.
	/// </summary>
	public const float kVH = (kFrameHeight / kFramesHeight);

	private Material _material;
	private int _layer;
	/// <summary>
	/// Total quads reserved by Build; the frames of all allocated signals together must fit within
	/// it.
	/// </summary>
	private int _segments;
	private float _radius;
	private float _offset;
	/// <summary>
	/// Atlas width in GUI length, used to turn a segment's width into a u coordinate.
	/// </summary>
	private float _segmentWidth;

	private bool _dirty = false;
	private Mesh _mesh;
	private Vector3[] _vertices;
	private int[] _triangles;
	private Vector2[] _uv;
	private Color32[] _colors;

	private List<SignalRendererVO> _allocated;
	private List<SignalRendererVO> _released;

	public SignalRenderer (Material material, int layer)
	{
		_material = material;

		if (ApplicationController.IsHighDPIAssets)
		{
			_material.SetTexture ("_MainTex", Resources.Load<Texture2D> ("Textures/Game/Signals@2x"));
		}
		else
		{
			_material.SetTexture ("_MainTex", Resources.Load<Texture2D> ("Textures/Game/Signals"));
		}

		_layer = layer;
		_mesh = new Mesh ();
		_allocated = new List<SignalRendererVO> ();
		_released = new List<SignalRendererVO> ();
	}

	public Material material
	{
		get
		{
			return _material;
		}
	}

	public void Build (int segmentAllocation, GameDisplay display)
	{
		_segments = segmentAllocation;
		UpdateSizes (display);
		_vertices = new Vector3[_segments * 4];
		_uv = new Vector2[_segments * 4];
		_colors = new Color32[_segments * 4];
		_triangles = new int[_segments * 6];

		int i = 0;
		int vertex = 0;
		int index = 0;
		// Each quad is wound (v, v+2, v+1) and (v+1, v+2, v+3).
		while (i < _segments)
		{
			_triangles[index] = vertex;
			_triangles[index + 1] = vertex + 2;
			_triangles[index + 2] = vertex + 1;
			_triangles[index + 3] = vertex + 1;
			_triangles[index + 4] = vertex + 2;
			_triangles[index + 5] = vertex + 3;

			i += 1;
			vertex += 4;
			index += 6;
		}
	}

	public void UpdateSizes (GameDisplay display)
	{
		// The radius is half a frame's height, so each quad is one frame row thick.
		_radius = display.GetGUIPixelLength (kFrameHeight) * 0.5f;
		_offset = display.GetGUIPixelLength (kFrameOffset);
		_segmentWidth = display.GetGUIPixelLength (kFramesWidth);
	}

	public int AllocateSignal (GameDisplay display, SignalDisplay sd, SignalTypeVO signalVO, Vector3 from, Vector3 to)
	{
		SignalRendererVO release = null;

		// Released records are reused first; since _allocated never shrinks, a record's index
		// stays the same for its whole life.
		if (_released.Count > 0)
		{
			release = _released[0];
			release.Setup (display, signalVO, from, to, _radius, _offset, signalVO.finishFrameIndex, signalVO.hasOffset);
			release.signal = sd;
			_released.RemoveAt (0);
			return _allocated.IndexOf (release);
		}
		else
		{
			release = new SignalRendererVO (display, signalVO, from, to, _radius, _offset, signalVO.finishFrameIndex, signalVO.hasOffset);
			release.signal = sd;
			_allocated.Add (release);
			return _allocated.Count - 1;
		}
	}

	public void ReleaseSignal (int id)
	{
		// The record stays in _allocated; Step draws its quads collapsed until it is reused.
		SignalRendererVO release = _allocated[id];
		release.released = true;
		_released.Add (release);
	}

	public void ResetFinished (int index)
	{
		if (index >= 0 && index < _allocated.Count)
		{
			SignalRendererVO signal = _allocated[index];
			signal.position = 0;
			signal.finished = false;
		}
	}

	public bool UpdateSignal (int index, float position, Color32 color, Vector3 from, Vector3 to)
	{
		if (index >= 0 && index < _allocated.Count)
		{
			SignalRendererVO signal = _allocated [index];
			signal.position = position;
			signal.color = color;
			signal.SetPositions (from, to, _radius, _offset, signal.hasShift);
			// Returns the finished flag set by the last Step, not a fresh check.
			return signal.finished;
		}

		return false;
	}

	public bool UpdateSignal (int index, float position, Color32 color, float lineSize, int overrideFrame = -1)
	{
		if (index >= 0 && index < _allocated.Count)
		{
			SignalRendererVO signal = _allocated [index];
			signal.position = position;
			signal.color = color;
			// lineSize is the 0 to 1 fraction of the way from start to end the strip reaches;
			// overrideFrame -1 keeps each segment's own frame.
			signal.lineSize = lineSize;
			signal.overrideFrame = overrideFrame;
			return signal.finished;
		}

		return false;
	}

	public void Step (float deltaTime)
	{
		Vector3 zero = Vector3.zero;

		int index = 0;
		int end = _allocated.Count;
		int segmentIndex = 0;
		int triangleIndex = 0;

		for (; index < end; index++)
		{
			SignalRendererVO s = _allocated[index];
			if (s.signal != null)
			{
				// Lets the signal's display update before this record is laid out.
				s.signal.UpdatePosition (deltaTime);
			}

			// The visible end; with lineSize 0.5 the strip stops halfway and distances below are
			// measured to that point.
			Vector3 to = Vector3.Lerp (s.from, s.to, s.lineSize);
			float distanceInFull = Vector2.Distance (s.from, to);

			// Segments start position units behind the end and are laid back toward the start, so
			// a growing position scrolls them past the end.
			float offsetPosition = -s.position;
			for (int i = 0, iend = s.segments.Length; i < iend; i++)
			{
				if (s.released || distanceInFull == 0)
				{
					_vertices[triangleIndex] = zero;
					_vertices[triangleIndex + 1] = zero;
					_vertices[triangleIndex + 2] = zero;
					_vertices[triangleIndex + 3] = zero;
				}
				else
				{
					bool last = i == iend - 1;
					int frame = s.overrideFrame > -1 ? s.overrideFrame : s.segments[i];
					float width = s.matchVisibleWidth [i] ? distanceInFull : s.widths [i];
					// Fractions of the distance, measured from the end; distance 100, position 30
					// and a first segment 20 wide give l0 -0.3 and l1 -0.1, both clamped to 0, so
					// that quad collapses at the end.
					float l0 = offsetPosition / distanceInFull;
					float l1 = (offsetPosition + width) / distanceInFull;
					if (last)
					{
						// The last segment always stretches to the start point, filling whatever
						// length remains.
						l1 = 1.0f;
					}

					Vector3 v0 = Vector3.Lerp (to, s.from, Mathf.Clamp01 (l0));
					Vector3 v1 = Vector3.Lerp (to, s.from, Mathf.Clamp01 (l1));

					_vertices [triangleIndex] = s.shift + v0 + s.offset;
					_vertices [triangleIndex + 1] = s.shift + v1 + s.offset;
					_vertices [triangleIndex + 2] = s.shift + v0 - s.offset;
					_vertices [triangleIndex + 3] = s.shift + v1 - s.offset;

					// Frame n spans atlas rows 1 - kVH·n down to 1 - kVH·(n+1); frame 2 spans v
					// 0.890625 to 0.8359375.
					float v1uv0 = 1.0f - (kVH * frame);
					float v1uv1 = 1.0f - (kVH * (frame + 1));

					// uv0 and uv1 clip the segment to the visible 0..distance range; uvLerp0 and
					// uvLerp1 give the clipped ends as fractions of the segment's width.
					float uv0 = offsetPosition < 0 ? 0 : offsetPosition;
					float uv1 = ((offsetPosition + width) > distanceInFull || last) ? distanceInFull : offsetPosition + width;
					float uvLerp0 = Mathf.Abs (uv0 - offsetPosition) / width;
					float uvLerp1 = Mathf.Abs (uv1 - offsetPosition) / width;
					float widthInUVMax = width / _segmentWidth;

					// Mathf.Lerp clamps, so non-looping frames never sample past their own width;
					// looping frames use the raw product, which exceeds it when the last segment
					// is stretched beyond its width.
					if (!s.loops[i])
					{
						uvLerp0 = Mathf.Lerp (0, widthInUVMax, uvLerp0);
						uvLerp1 = Mathf.Lerp (0, widthInUVMax, uvLerp1);
					}
					else
					{
						uvLerp0 = widthInUVMax * uvLerp0;
						uvLerp1 = widthInUVMax * uvLerp1;
					}

					// Swapping the rows mirrors the frame vertically.
					if (s.flip)
					{
						float swap = v1uv0;
						v1uv0 = v1uv1;
						v1uv1 = swap;
					}

					_uv [triangleIndex] = new Vector2 (uvLerp0, v1uv0);
					_uv [triangleIndex + 1] = new Vector2 (uvLerp1, v1uv0);
					_uv [triangleIndex + 2] = new Vector2 (uvLerp0, v1uv1);
					_uv [triangleIndex + 3] = new Vector2 (uvLerp1, v1uv1);

					_colors [triangleIndex] = s.color;
					_colors [triangleIndex + 1] = s.color;
					_colors [triangleIndex + 2] = s.color;
					_colors [triangleIndex + 3] = s.color;

					offsetPosition += width;
					// Finished once the finish frame's far edge reaches or passes the end point
					// (l1 at or below 0); ResetFinished clears it.
					if (i == s.finishIndex && l1 <= 0)
					{
						s.finished = true;
					}
				}

				segmentIndex += 1;
				triangleIndex += 4;
			}
		}

		// Slots past the last signal collapse to zero so leftovers from earlier frames vanish.
		while (segmentIndex < _segments)
		{
			_vertices[triangleIndex] = zero;
			_vertices[triangleIndex + 1] = zero;
			_vertices[triangleIndex + 2] = zero;
			_vertices[triangleIndex + 3] = zero;

			segmentIndex += 1;
			triangleIndex += 4;
		}

		_dirty = true;
	}

	public void Render ()
	{
		if (_dirty)
		{
			// Uploads only when Step ran since the last Render; the mesh is drawn on every call.
			_mesh.Clear (false);
			_mesh.MarkDynamic ();
			_mesh.vertices = _vertices;
			_mesh.triangles = _triangles;
			_mesh.colors32 = _colors;
			_mesh.uv = _uv;

			_dirty = false;
		}

		Graphics.DrawMesh (_mesh, Matrix4x4.identity, _material, _layer);
	}

	/// <summary>
	/// Per-signal record: frame indices, GUI widths and loop flags, plus geometry derived from the
	/// two end points.
	/// </summary>
	private class SignalRendererVO
	{
		public float position;
		public Color32 color;
		public float lineSize;
		public bool finished  = false;
		public bool released = false;
		public bool flip = false;
		public int overrideFrame = -1;
		public SignalDisplay signal;

		public bool hasShift { get; private set; }
		public int finishIndex { get; private set; }
		public float angle { get; private set; }
		public Vector3 from { get; private set; }
		public Vector3 to { get; private set; }
		public Vector3 offset { get; private set; }
		public Vector3 shift { get; private set; }

		public int[] segments { get; private set; }
		public float[] widths { get; private set; }
		public bool[] loops { get; private set; }
		public bool[] matchVisibleWidth { get; private set; }

		public SignalRendererVO (GameDisplay display, SignalTypeVO type, Vector3 from, Vector3 to, float rad, float offsetWidth, int finishIndex, bool hasShift = true)
		{
			Setup (display, type, from, to, rad, offsetWidth, finishIndex, hasShift);
		}

		public void Setup (GameDisplay display, SignalTypeVO type, Vector3 from, Vector3 to, float rad, float offsetWidth, int finishIndex, bool hasShift = true)
		{
			overrideFrame = -1;
			segments = type.frames;
			this.finishIndex = finishIndex;

			widths = new float[segments.Length];
			loops = new bool[segments.Length];
			matchVisibleWidth = type.matchVisibleWidth;
			for (int i = 0, iend = widths.Length; i < iend; i++)
			{
				// Each frame's pixel width is converted to GUI length once here, so Step works
				// only in GUI units.
				SignalFrameVO frame = DataController.GetSignalFrame (segments [i]);
				widths [i] = display.GetGUIPixelLength (frame.width);
				loops [i] = frame.loops;
			}

			SetPositions (from, to, rad, offsetWidth, hasShift);
			position = 0;
			lineSize = 1;
			released = false;
			finished = false;
		}

		public void SetPositions (Vector3 from, Vector3 to, float rad, float offsetWidth, bool hasShift = true)
		{
			this.hasShift = hasShift;
			this.from = from;
			this.to = to;
			angle = Mathf.Atan2 (to.y - from.y, to.x - from.x);

			// flip follows the cross product of the two positions; it reverses the sideways shift
			// here and the texture rows in Step.
			Vector3 normal = Vector3.Cross (to, from).normalized;
			flip = Vector3.Dot (normal, Vector3.up) > 0;

			// offset is the line's perpendicular scaled by rad, the strip's half-thickness; shift
			// moves the whole strip sideways by offsetWidth when hasShift is set.
			offset = new Vector3 (Mathf.Cos (angle + (Mathf.PI * 0.5f)) * rad, Mathf.Sin (angle + (Mathf.PI * 0.5f)) * rad, 0);
			shift  = hasShift ? new Vector3 (Mathf.Cos (angle + (Mathf.PI * 0.5f)) * offsetWidth, Mathf.Sin (angle + (Mathf.PI * 0.5f)) * offsetWidth, 0) : Vector3.zero;
			if(flip){
				shift = -shift;
			}
		}
	}
}
