/*
 * Holds a triangle's normal and its three edges: edge1 p1-p2, edge2 p1-p3, edge3 p2-p3.
 */
using UnityEngine;

public class MeshTriangle
{
	public Vector3 normal { get; private set; }
	public MeshEdge edge1 { get; private set; }
	public MeshEdge edge2 { get; private set; }
	public MeshEdge edge3 { get; private set; }

	public MeshTriangle(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 normal, int vi1, int vi2, int vi3, MeshEdge.CompareType compareType)
	{
		this.normal = normal;
		edge1 = new MeshEdge (p1, p2, vi1, vi2, compareType);
		edge2 = new MeshEdge (p1, p3, vi1, vi3, compareType);
		edge3 = new MeshEdge (p2, p3, vi2, vi3, compareType);
	}

	/// <summary>
	/// Reuses the same edge objects so their ids stay valid; only positions and normal change.
	/// </summary>
	public void Update( Vector3 p1, Vector3 p2, Vector3 p3, Vector3 normal )
	{
		edge1.Update ( p1, p2 );
		edge2.Update ( p1, p3 );
		edge3.Update ( p2, p3 );
		this.normal = normal;
	}
}
