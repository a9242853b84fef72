// Stand-in for UnityEngine (Unity 4): Camera with an orthographic mapping between screen and world. Not Unity; a small working replacement.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public sealed class Camera : Behaviour
	{
		// Screen and world are mapped orthographically whatever this says (the game's cameras are all orthographic).
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.objects)
					if (go.tag == "MainCamera" && go.activeInHierarchy)
					{
						Camera c = go.Get(typeof(Camera)) as Camera;
						if (c != null && c.enabled) return c;
					}
				return null;
			}
		}

		// The whole screen, or the target texture when one is set.
		public float pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public float pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		float HalfWidth { get { return orthographicSize * pixelWidth / pixelHeight; } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((v.x / HalfWidth + 1f) * 0.5f * pixelWidth, (v.y / orthographicSize + 1f) * 0.5f * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 v = new Vector3((position.x / pixelWidth * 2f - 1f) * HalfWidth, (position.y / pixelHeight * 2f - 1f) * orthographicSize, position.z);
			return transform.position + transform.rotation * v;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			position.z = nearClipPlane;
			return new Ray(ScreenToWorldPoint(position), transform.rotation * Vector3.forward);
		}

		// OpenGL convention as in Unity: camera space looks down -z.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 inv = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(transform.rotation), Vector3.one) * Matrix4x4.TRS(-transform.position, Quaternion.identity, Vector3.one);
				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * inv;
			}
		}

		public Matrix4x4 cameraToWorldMatrix
		{
			get { return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one) * Matrix4x4.Scale(new Vector3(1f, 1f, -1f)); }
		}

		public Matrix4x4 projectionMatrix
		{
			get { return Matrix4x4.Ortho(-HalfWidth, HalfWidth, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane); }
		}
	}
}
