// Stand-in for UnityEngine (Unity 4): renderers, meshes, materials, textures, render textures, Graphics. Not Unity; a small working replacement.
// Nothing is drawn: these types keep their data so the game can build and read it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Textures, meshes and renderers here only hold their data: meshes keep copied arrays and work
	/// out their bounds, and renderers and mesh filters hand out their own copies, but the draw,
	/// blit and material calls render nothing.
	/// </summary>
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture { }

	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> _pool = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width; this.height = height; this.depth = depth; this.format = format;
		}

		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }
		public bool generateMips { get; set; } = true;

		/// <summary>
		/// Create allocates nothing and returns true, and Release frees nothing; in Unity these
		/// create and free the texture's GPU memory.
		/// </summary>
		public bool Create() { return true; }
		public void Release() { }
		public void DiscardContents() { }
		public void MarkRestoreExpected() { }

		// Temporaries are pooled by size and depth, as Unity does.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			RenderTexture rt = _pool.Find(t => t.width == width && t.height == height && t.depth == depthBuffer);
			if (rt != null) _pool.Remove(rt);
			else rt = new RenderTexture(width, height, depthBuffer) { name = "TempBuffer" };
			rt.Create();
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !_pool.Contains(temp)) _pool.Add(temp);
		}
	}

	public class Material : Object
	{
		internal Renderer _owner;

		public Material() { }
		/// <summary>
		/// Only the name is copied, unlike Unity, whose copy constructor also takes the source's
		/// shader and property values.
		/// </summary>
		public Material(Material source)
		{
			name = source.name;
		}

		/// <summary>
		/// These setters drop their values, where Unity stores them on the material.
		/// </summary>
		public void SetColor(string propertyName, Color color) { }
		public void SetFloat(string propertyName, float value) { }
		public void SetTexture(string propertyName, Texture texture) { }
	}

	public class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private int[] _triangles = new int[0];
		private Vector2[] _uv = new Vector2[0];
		private Color32[] _colors32 = new Color32[0];
		internal MeshFilter _owner;

		public Bounds bounds { get; set; }

		// As in Unity, the arrays are copied in and out.
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
		public Color32[] colors32 { get { return (Color32[])_colors32.Clone(); } set { _colors32 = value != null ? (Color32[])value.Clone() : new Color32[0]; } }

		public int[] triangles
		{
			get { return (int[])_triangles.Clone(); }
			set
			{
				int[] t = value ?? new int[0];
				if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
				foreach (int i in t)
				{
					if (i < 0 || i >= _vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
				}
				_triangles = (int[])t.Clone();
			}
		}

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			_vertices = new Vector3[0]; _triangles = new int[0]; _uv = new Vector2[0]; _colors32 = new Color32[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices) b.Encapsulate(v);
			bounds = b;
		}

		public void MarkDynamic() { }

		internal void CopyTo(Mesh m)
		{
			m._vertices = (Vector3[])_vertices.Clone(); m._triangles = (int[])_triangles.Clone();
			m._uv = (Vector2[])_uv.Clone(); m._colors32 = (Color32[])_colors32.Clone();
			m.bounds = bounds;
		}
	}

	public class MeshFilter : Component
	{
		private Mesh _mesh;

		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }

		// Reading mesh gives this filter its own copy of the shared mesh (a new one if none), as in Unity.
		public Mesh mesh
		{
			get
			{
				if (_mesh == null || _mesh._owner != this)
				{
					Mesh m = new Mesh();
					if (_mesh != null) { _mesh.CopyTo(m); m.name = _mesh.name + " Instance"; }
					m._owner = this;
					_mesh = m;
				}
				return _mesh;
			}
			set { _mesh = value; if (value != null) value._owner = this; }
		}
	}

	public class Renderer : Component
	{
		private Material _material;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return _material; } set { _material = value; } }

		// Reading material gives this renderer its own copy of the shared material, as in Unity.
		public Material material
		{
			get
			{
				if (_material == null || _material._owner != this)
				{
					_material = _material != null ? new Material(_material) { name = _material.name + " (Instance)" } : new Material();
					_material._owner = this;
				}
				return _material;
			}
			set { _material = value; }
		}

		public Matrix4x4 localToWorldMatrix { get { return transform.localToWorldMatrix; } }

		internal virtual Mesh boundsMesh
		{
			get { MeshFilter f = gameObject.Get(typeof(MeshFilter)) as MeshFilter; return f != null ? f.sharedMesh : null; }
		}

		// World-space box around the drawn mesh (a point at the object when it has none).
		public Bounds bounds
		{
			get
			{
				Mesh m = boundsMesh;
				return m != null ? m.bounds.Transformed(transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		private Mesh _mesh;

		// On a placeholder the mesh the prefab would have held is a blank one.
		public Mesh sharedMesh
		{
			get { if (_mesh == null && gameObject.InPlaceholder) _mesh = new Mesh { name = gameObject.name }; return _mesh; }
			set { _mesh = value; }
		}

		internal override Mesh boundsMesh { get { return sharedMesh; } }

		public void SetBlendShapeWeight(int index, float value) { }

		// No skinning here: the baked mesh is the shared mesh as it stands.
		public void BakeMesh(Mesh mesh)
		{
			if (sharedMesh != null) sharedMesh.CopyTo(mesh);
			else mesh.Clear();
		}
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { if (mesh == null) throw new ArgumentNullException("mesh"); }
		/// <summary>
		/// Only the active render texture is set, as Unity's Blit also does; no pixels go from
		/// source into dest, unlike Unity.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { RenderTexture.active = dest; }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { RenderTexture.active = dest; }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
	}
}
