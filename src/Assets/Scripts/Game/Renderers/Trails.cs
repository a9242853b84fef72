/*
 * Builds one dynamic mesh of tapered ribbons, one per trail, whose heads wander around the origin.
 * Each Trail keeps a singly linked list of TrailPoints from its moving head (endPoint) back
 * through older samples. Update moves the head every frame and inserts a new point after it once
 * the head is spawnDistance from the last sample. A coroutine running at frameRate has every trail
 * write its quads into a fixed slice of shared vertex and triangle arrays, then uploads those
 * arrays. The array sizes come from trailCount and maxPoints in Awake, so changing those fields
 * later does not resize anything.
 */
using UnityEngine;
using System.Collections;

// Trials render
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class Trails : MonoBehaviour {
  /// <summary>
  /// A mutable position linked to the next older point. Because it is a class, nodes cut off by
  /// Render can be reused through the pool.
  /// </summary>
  private class TrailPoint {
    public float x, y, z;
    public TrailPoint next;

    public TrailPoint(TrailPoint t) {
      x = t.x;
      y = t.y;
      z = t.z;
    }
    public TrailPoint(Vector3 v) {
      x = v.x;
      y = v.y;
      z = v.z;
    }
    public Vector3 ToVector3() {
      return new Vector3(x, y, z);
    }
    public void Set(TrailPoint t) {
      x = t.x;
      y = t.y;
      z = t.z;
    }
    public float Distance(TrailPoint v) {
      float x = this.x - v.x, y = this.y - v.y, z = this.z - v.z;
      return Mathf.Sqrt(x * x + y * y + z * z);
    }
    public void Add(Vector3 v) {
      x += v.x; y += v.y; z += v.z;
    }
  }

  private class Trail {
    public TrailPoint endPoint;
    public Vector3 velocity;

    /// <summary>
    /// _vi and _ti are this trail's first vertex slot and first triangle-index slot. Each trail
    /// owns maxPoints * 2 vertices and maxPoints * 6 indices.
    /// </summary>
    private int _vi, _ti;
    private int _pointCount;
    private Trails _controller;
    private TrailPoint _pool;
    
    public Trail(int vi, int ti, Trails controller) {
      _vi = vi;
      _ti = ti;
      _controller = controller;
      // The trail starts with two points at the same position: the head and one sample.
      _pointCount = 2;

      Vector3 startPoint = Random.onUnitSphere * _controller.spawnRadius;
      this.endPoint = new TrailPoint(startPoint);
      this.endPoint.next = new TrailPoint(startPoint);
      // The initial velocity points from a second random sphere point toward the start point,
      // scaled to trailSpeed.
      velocity = (startPoint - Random.onUnitSphere * _controller.spawnRadius).normalized * _controller.trailSpeed;
    }

    public void Update(float delta) {
      Vector3 direction = velocity.normalized;
      Vector3 cdirection = -endPoint.ToVector3();
      // While the head is outside sphereRadius, its direction is steered toward the origin by 0.99
      // * delta per frame (about 0.0165 at 60 fps). Lerping between two unit vectors can give a
      // length below 1, so the speed can drop below trailSpeed.
      if(cdirection.magnitude > _controller.sphereRadius) {
        velocity = Vector3.Lerp(direction, cdirection.normalized, 0.99f * delta) * _controller.trailSpeed;
      }

      endPoint.Add(velocity * delta);

      // The new point copies the head's position and is inserted right after it. The head keeps
      // moving, and the old first sample moves one place back in the list.
      if(this.endPoint.Distance(this.endPoint.next) > _controller.spawnDistance) {
        TrailPoint t = null;
        // The pool holds at most one node reclaimed by Render.
        if(_pool != null) {
          t = _pool;
          t.Set(this.endPoint);
          _pool = null;
        } else {
          t = new TrailPoint(this.endPoint);
        }
        t.next = this.endPoint.next;
        this.endPoint.next = t;
        if(_pointCount < _controller.maxPoints) {
          _pointCount++;
        }
      }
    }

    public void Render(Vector3[] vertices, int[] triangles) {
      float dt = 0;
      // The nominal trail length. For example, with 20 points and spawnDistance 10, row is 190.
      float row = (_pointCount - 1) * _controller.spawnDistance;
      int vi = _vi, ti = _ti;
      TrailPoint point = endPoint;
      TrailPoint prev = null;

      for(int i = 0; i < _controller.maxPoints; i++) {
        if(point != null && point.next != null) {
          // Continuing the example, a segment starting 95 units from the head has t 0.5 and is
          // drawn at half width.
          float ct = Mathf.Clamp01(dt / row); // Current t, from 0 to 1
          float ctw = _controller.trailWidth * (1.0f - ct); // Current trail width using t for a taper

          Vector3 p0 = point.ToVector3();
          Vector3 p1 = point.next.ToVector3();
          // p2 is normal to the plane through the origin and the segment. p3 lies in that plane,
          // perpendicular to the segment, and gives the ribbon's width direction.
          Vector3 p2 = Vector3.Cross(p0, p1).normalized;
          Vector3 p3 = Vector3.Cross(p2, p1 - p0).normalized;

          vertices[vi] = p0 + p3 * ctw;
          vertices[vi + 1] = p0 - p3 * ctw;

          // The first pair has no earlier pair, so triangles start from the second segment and
          // join each pair to the previous two vertices.
          if(prev != null) {
            // Reversed triangle direction because I reversed mesh normals
            triangles[ti] = vi - 2; triangles[ti + 1] = vi; triangles[ti + 2] = vi - 1;
            triangles[ti + 3] = vi; triangles[ti + 4] = vi + 1; triangles[ti + 5] = vi - 1;
          }

          dt += point.Distance(point.next);
        } else {
          // Slots with no segment get triangles whose indices are all 0, so they draw nothing.
          triangles[ti] = 0; triangles[ti + 1] = 0; triangles[ti + 2] = 0;
          triangles[ti + 3] = 0; triangles[ti + 4] = 0; triangles[ti + 5] = 0;
        }

        vi += 2;
        ti += 6;

        if(point != null) {
          prev = point;
          point = point.next;
        }
      }

      // prev is the last node visited, so the list is cut there to at most maxPoints nodes. The
      // first detached node is kept in the pool for reuse.
      if(prev != null) {
        if(prev.next != null) {
          _pool = prev.next;
        }
        prev.next = null;
      }
    }
  }

  public int trailCount = 10;
  public int frameRate = 30;
  public int maxPoints = 20;
  public float spawnDistance = 10;
  public float spawnRadius = 35;
  public float sphereRadius = 30;
  public float trailWidth = 1;
  public float trailSpeed = 5;

  private Mesh _mesh;
  private Vector3[] _vertices;
  private int[] _triangles;

  private Trail[] _trails;

  protected void Awake() {
    _trails = new Trail[trailCount];
    // For example, 10 trails of 20 points need 400 vertices and 1200 triangle indices.
    _vertices = new Vector3[trailCount * maxPoints * 2];
    _triangles = new int[trailCount * maxPoints * 6];

    for(int i = 0; i < trailCount; i++) {
      Trail t = new Trail(i * maxPoints * 2, i * maxPoints * 6, this);
      _trails[i] = t;
    }

    _mesh = new Mesh();
    _mesh.vertices = _vertices;
    _mesh.triangles = _triangles;

    GetComponent<MeshFilter>().mesh = _mesh;
  }
  protected void Start() {
    // The mesh is rebuilt at frameRate, separately from the per-frame motion in Update.
    StartCoroutine(RoutineMeshUpdate());
  }
  protected void Update() {
    for(int i = 0, l = _trails.Length; i < l; i++) {
      _trails[i].Update(Time.deltaTime);
    }
  }
  private IEnumerator RoutineMeshUpdate() {
    float frameTime = 1.0f / frameRate;
    while(true) {
      for(int i = 0, l = _trails.Length; i < l; i++) {
        _trails[i].Render(_vertices, _triangles);
      }
      // Vertices are assigned before triangles because Unity checks triangle indices against the
      // current vertex count.
      _mesh.Clear();
      _mesh.MarkDynamic();
      _mesh.vertices = _vertices;
      _mesh.triangles = _triangles;
      // At the default frameRate of 30, this waits about 0.033 seconds between rebuilds.
      yield return new WaitForSeconds(frameTime);
    }
  }
}
