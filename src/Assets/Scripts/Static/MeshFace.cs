/*
 * Groups triangles that share a normal, taken from the first one, and works out the face's border
 * edges by counting how many of its triangles use each edge id.
 */
using System.Collections.Generic;
using UnityEngine;

// this is a reference for the a sillouette cutting shader..
public class MeshFace
{
	public List<MeshTriangle> triangles { get; private set; }
	public List<MeshEdge> outerEdges { get; private set; }

	public Vector3 normal { get; private set; }

	public MeshFace( MeshTriangle triangle )
	{
		triangles = new List<MeshTriangle>();
		triangles.Add (triangle);
		// The normal stays fixed from the first triangle; AddTriangle never changes it.
		normal = triangle.normal;

		outerEdges = new List<MeshEdge> ();
	}

	public void AddTriangle( MeshTriangle triangle )
	{
		triangles.Add (triangle);
	}

	/// <summary>
	/// Call this after every AddTriangle, since it only sees triangles added so far.
	/// </summary>
	public void FindOuterEdges( Dictionary<int, MeshEdge> lookup )
	{
		Dictionary<int,int> outerMask = new Dictionary<int, int> ();
		for( int i = 0, imax = triangles.Count; i < imax; i++ )
		{
			MeshTriangle triangle = triangles[i];
			int id1 = triangle.edge1.id;
			int id2 = triangle.edge2.id;
			int id3 = triangle.edge3.id;
			
			if( outerMask.ContainsKey( id1 ) ) outerMask[ id1 ]++;
			else outerMask.Add( id1, 1 );
			
			if( outerMask.ContainsKey( id2 ) ) outerMask[ id2 ]++;
			else outerMask.Add (id2, 1);
			
			if( outerMask.ContainsKey( id3 ) ) outerMask[ id3 ]++;
			else outerMask.Add (id3, 1);
		}
		
		outerEdges.Clear ();
		foreach( KeyValuePair<int,int> pair in outerMask )
		{
			// A quad of two triangles uses its diagonal id twice, so that edge is dropped and only
			// the four sides (count 1) remain.
			if( pair.Value == 1 )
			{
				// The ids come from MeshTopology's edgeLookup, which holds every assigned edge id.
				outerEdges.Add( lookup[ pair.Key ] );
			}
		}
	}
}
