// Stand-in for UnityEngine (Unity 4): Rigidbody2D, Joint2D, DistanceJoint2D, Collider, BoxCollider. Not Unity; a small working replacement.
// There is no physics step: 2D bodies and joints keep their settings; colliders answer ray tests against their world box.
namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }
	public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }

	public class Rigidbody2D : Component
	{
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float gravityScale { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
		public Vector2 velocity { get; set; }

		// The body's position is its transform's.
		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		// Changes the velocity the force would give; nothing integrates it.
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (isKinematic || mass <= 0f) return;
			velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.deltaTime);
		}
	}

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }
		public bool collideConnected { get; set; }
	}

	public class DistanceJoint2D : Joint2D
	{
		public float distance { get; set; } = 1f;
		public bool maxDistanceOnly { get; set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// World-space box: the renderer's bounds for a plain collider.
		public virtual Bounds bounds
		{
			get
			{
				Renderer r = gameObject.Get(typeof(Renderer)) as Renderer;
				return r != null ? r.bounds : new Bounds(transform.position, Vector3.zero);
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float d;
			if (!enabled || !gameObject.activeInHierarchy || !bounds.IntersectRay(ray, out d) || d > distance) return false;
			hitInfo.point = ray.GetPoint(d);
			hitInfo.distance = d;
			hitInfo.collider = this;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		private Vector3 _center, _size;
		private bool _fitted;

		// Until set, the box fits the object's mesh (a unit cube without one), as Unity sizes a new BoxCollider.
		private void Fit()
		{
			if (_fitted) return;
			_fitted = true;
			MeshFilter f = gameObject.Get(typeof(MeshFilter)) as MeshFilter;
			Bounds b = f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
			_center = b.center; _size = b.size;
		}

		public Vector3 center { get { Fit(); return _center; } set { Fit(); _center = value; } }
		public Vector3 size { get { Fit(); return _size; } set { Fit(); _size = value; } }

		public override Bounds bounds { get { return new Bounds(center, size).Transformed(transform.localToWorldMatrix); } }
	}
}
