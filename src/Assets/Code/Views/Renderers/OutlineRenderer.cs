/*
 * Draws thin coloured line segments as one shared quad mesh rewritten every frame. Callers reserve
 * capacity with Allocate, then Build sizes every array once. Each frame, Prepare rewinds the line
 * list and has every registered target UpdateOutline; AddLine stores endpoints with colour, target
 * and id. Step then turns each stored line into a screen-space quad, and Render uploads vertices
 * and colours and draws. Prepare and Step take the same lock, so the list is not rewound while
 * Step reads it.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

public class OutlineRenderer : AbstractRenderer
{
	private const float kOutlineWidth = 1.5f;
	/// <summary>
	/// Lines requested since the last Build; Build sizes from it and then clears it.
	/// </summary>
	private int _lineAllocation = 0;
	private int _pointIndex = 0;
	/// <summary>
	/// Capacity in points, two per line; Step walks every slot up to it.
	/// </summary>
	private int _bufferSize = 0;
	private bool _ready = false;

	private List<IOutlineTarget> _targets;

	private Vector3[] _pointsBuffer;
	private IOutlineTarget[] _targetBuffer;
	private Color32[] _colorsBuffer;
	private int[] _idBuffer;

	private Mesh _mesh;
	private Vector3[] _vertices;
	private int[] _triangles;
	private Vector2[] _uv;
	private Color32[] _colors;
	private Material _material;
	private int _layer;

	private object _syncRender = new object();

	public OutlineRenderer(Camera renderCamera, Material material, int layer)
	{
		_targets = new List<IOutlineTarget>();
		_lineAllocation = 0;
		_pointIndex = 0;
		_bufferSize = 0;
		_mesh = new Mesh();
		_ready = false;
		_material = material;
		_layer = layer;
	}

	public Material material
	{
		get
		{
			return _material;
		}
	}

	public void Allocate (int count)
	{
		_lineAllocation += count;
	}

	public void AddTarget (IOutlineTarget target)
	{
		_targets.Add (target);
	}

	public void RemoveTarget (IOutlineTarget target)
	{
		if (_targets.Contains (target))
		{
			_targets.Remove (target);
		}
	}

	public void Build ()
	{
		// Four vertices and six indices per line; for example Allocate(10) then Allocate(5) gives
		// 60 vertices and 90 indices.
		_vertices = new Vector3[_lineAllocation * 4];
		_triangles = new int[_lineAllocation * 6];
		_uv = new Vector2[_lineAllocation * 4];
		_colors = new Color32[_lineAllocation * 4];

		// Buffers for dynamic data
		_pointsBuffer = new Vector3[_lineAllocation * 2];
		_colorsBuffer = new Color32[_lineAllocation * 1];
		_targetBuffer = new IOutlineTarget[_lineAllocation * 1];
		_idBuffer = new int[_lineAllocation * 1];

		_bufferSize = _lineAllocation * 2;
		_lineAllocation = 0;
		_ready = true;

		int i = 0;
		int index = 0;
		int end = _vertices.Length;
		while (i < end)
		{
			// UVs and index pattern are fixed per slot here, so afterwards only positions and
			// colours change.
			_uv[i] = new Vector2(0, 0);
			_uv[i + 1] = new Vector2(1, 0);
			_uv[i + 2] = new Vector2(0, 1);
			_uv[i + 3] = new Vector2(1, 1);

			_triangles[index] = i;
			_triangles[index + 1] = i + 1;
			_triangles[index + 2] = i + 2;
			_triangles[index + 3] = i + 1;
			_triangles[index + 4] = i + 3;
			_triangles[index + 5] = i + 2;

			i += 4;
			index += 6;
		}

		_mesh.vertices = _vertices;
		_mesh.triangles = _triangles;
		_mesh.uv = _uv;
	}

	public void AddLine (Vector3 p0, Vector3 p1, Color32 color, IOutlineTarget target, int id = 0)
	{
		if (!_ready)
		{
			return;
		}

		// Lines past the reserved capacity are dropped.
		if (_pointIndex >= _pointsBuffer.Length)
		{
			return;
		}

		int colorIndex = _pointIndex / 2;
		_pointsBuffer[_pointIndex] = p0;
		_pointsBuffer[_pointIndex + 1] = p1;
		_colorsBuffer[colorIndex] = color;
		_targetBuffer[colorIndex] = target;
		_idBuffer[colorIndex] = id;
		_pointIndex += 2;
	}

	public void Prepare ()
	{
		lock (_syncRender)
		{
			// Rewinds the write position so this frame's lines overwrite last frame's from slot 0.
			_pointIndex = 0;
			for (int i = 0, iend = _targets.Count; i < iend; i++)
			{
				_targets[i].UpdateOutline ();
			}
		}
	}

	public void Step (Matrix4x4 cameraGameVP, Matrix4x4 cameraFrontI)
	{
		if (!_ready)
		{
			return;
		}

		Vector3 zero = Vector3.zero;
		lock (_syncRender)
		{
			int id = -1;
			IOutlineTarget lastTarget = null;
			Matrix4x4 matrix = Matrix4x4.identity;

			int vertIndex = 0;
			for (int i = 0; i < _bufferSize; i += 2)
			{
				if (i < _pointIndex)
				{
					int colorIndex = i / 2;
					Vector3 p0 = _pointsBuffer[i];
					Vector3 p1 = _pointsBuffer[i + 1];
					Color32 color = _colorsBuffer[colorIndex];

					try
					{
						IOutlineTarget target = _targetBuffer[colorIndex];
						int currentId = _idBuffer[colorIndex];

						// The matrix is fetched only when target or id changes from the previous
						// line, so consecutive lines of one target share it.
						if (target != lastTarget || currentId != id)
						{
							matrix = cameraGameVP * target.GetMatrix (currentId);
						}

						p0 = (Vector3)(cameraFrontI * matrix.MultiplyPoint (p0) / ApplicationController.scale);
						p1 = (Vector3)(cameraFrontI * matrix.MultiplyPoint (p1) / ApplicationController.scale);
						// Depth comes from the target, not from the projected point.
						p0.z = target.zOffset;
						p1.z = target.zOffset;

						lastTarget = target;
						id = currentId;

						// The line's angle minus a quarter turn gives its perpendicular; a line
						// from (0,0) to (10,0) gives cos 0 and sin -1, so corners sit 1.5 above
						// and below it, 3 units thick.
						float rotation = Mathf.Atan2 (p1.y - p0.y, p1.x - p0.x) - (Mathf.PI / 2);
						float cos = Mathf.Cos (rotation);
						float sin = Mathf.Sin (rotation);

						_vertices [vertIndex] = p0 + new Vector3 (cos * -kOutlineWidth, sin * -kOutlineWidth, 0);
						_vertices [vertIndex + 1] = p1 + new Vector3 (cos * -kOutlineWidth, sin * -kOutlineWidth, 0);
						_vertices [vertIndex + 2] = p0 + new Vector3 (cos * kOutlineWidth, sin * kOutlineWidth, 0);
						_vertices [vertIndex + 3] = p1 + new Vector3 (cos * kOutlineWidth, sin * kOutlineWidth, 0);

						_colors [vertIndex] = color;
						_colors [vertIndex + 1] = color;
						_colors [vertIndex + 2] = color;
						_colors [vertIndex + 3] = color;
					}
					catch
					{
					}
				}
				else
				{
					// Unused slots collapse to one point and draw nothing.
					_vertices [vertIndex] = zero;
					_vertices [vertIndex + 1] = zero;
					_vertices [vertIndex + 2] = zero;
					_vertices [vertIndex + 3] = zero;
				}

				vertIndex += 4;
			}
		}
	}

	public void Render ()
	{
		if (!_ready)
		{
			return;
		}

		_mesh.MarkDynamic ();
		// Positions and colours written by Step are uploaded here; triangles and UVs stay as Build
		// set them.
		_mesh.vertices = _vertices;
		_mesh.colors32 = _colors;
		Graphics.DrawMesh (_mesh, Matrix4x4.identity, _material, _layer);
	}
}
