using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Edge, triangle and optional face data built from a mesh's triangle list, used to find silhouette
/// edges from a view position.
/// </summary>
public class MeshTopology
{
	public List<MeshFace> faces { get; private set; }
	public List<MeshTriangle> triangles { get; private set; }
	public List<MeshEdge> edges { get; private set; }

	public Dictionary<int,MeshEdge> edgeLookup { get; private set; }
	
	public MeshTopology( Mesh mesh = null, MeshEdge.CompareType compareType = MeshEdge.CompareType.Points, bool createFaces = false )
	{
		faces = new List<MeshFace>();
		triangles = new List<MeshTriangle>();
		edges = new List<MeshEdge>();
		edgeLookup = new Dictionary<int, MeshEdge>();

		if( mesh != null )
		{
			ScanMesh (mesh, compareType, createFaces);
		}
	}

	/// <summary>
	/// Rebuilds everything from scratch. The edge objects are new, so pointIDs from AssignPointIDs
	/// must be assigned again after a rescan. Reads indices in threes.
	/// </summary>
	public void ScanMesh( Mesh mesh, MeshEdge.CompareType compareType, bool createFaces = false )
	{
		int id = 0;

		triangles.Clear ();
		edges.Clear ();
		edgeLookup.Clear ();
		faces.Clear ();
		
		Vector3[] vertices = mesh.vertices;
		int[] tris = mesh.triangles;
		
		for( int i = 0, imax = tris.Length; i < imax; i+=3 )
		{
			int vi1 = tris[i+0];
			int vi3 = tris[i+2];
			int vi2 = tris[i+1];
			Vector3 i1 = vertices[vi1];
			Vector3 i3 = vertices[vi3];
			Vector3 i2 = vertices[vi2];

			// Vertices are passed in the order 1,3,2 and the normal is Cross(v3-v1, v2-v1).
			// UpdateMesh reads them back in this same order, so both must change together.
			MeshTriangle triangle = new MeshTriangle(i1, i3, i2, Vector3.Cross(i3-i1, i2-i1), vi1, vi3, vi2, compareType);
			// Edges that are equal under the compare type share one id, so an edge between two
			// triangles is counted once per triangle later on.
			AssignEdgeID (ref id, triangle.edge1, edges);
			AssignEdgeID (ref id, triangle.edge2, edges);
			AssignEdgeID (ref id, triangle.edge3, edges);
			triangles.Add (triangle);
		}

		// build faces from the triangles
		// if neccessary
		if (createFaces) 
		{
			for( int i = 0, imax = triangles.Count; i < imax; i++ )
			{
				bool addedToFace = false;
				MeshTriangle triangle = triangles[i];
				for( int j = 0, jmax = faces.Count; j < jmax; j++ )
				{
					MeshFace face = faces[j];
					// Groups by orientation only, so parallel triangles join the first matching
					// face even when not adjacent. A zero-area triangle has a zero normal and
					// always starts its own face.
					if( Vector3.Dot (triangle.normal.normalized, face.normal.normalized) >= 0.9999f )
					{
						// add here..
						face.AddTriangle( triangle );
						addedToFace = true;
						break;
					}
				}
				
				if( !addedToFace ) 
				{
					faces.Add (new MeshFace (triangle));
				}
			}
			
			// Runs only after all triangles are grouped, because outer edges depend on every
			// triangle in the face.
			for( int i = 0, imax = faces.Count; i < imax; i++ )
			{
				MeshFace face = faces[i];
				face.FindOuterEdges( edgeLookup );
			}
		}
	}

	/// <summary>
	/// Expects the same vertex layout as the scanned mesh. Only positions and normals move; edge
	/// ids and faces stay as scanned.
	/// </summary>
	public void UpdateMesh( Mesh mesh )
	{
		Vector3[] vertices = mesh.vertices;
		for( int i = 0, imax = triangles.Count; i < imax; i++ )
		{
			MeshTriangle triangle = triangles[i];
			Vector3 i1 = vertices[triangle.edge1.vi1];
			Vector3 i2 = vertices[triangle.edge1.vi2];
			Vector3 i3 = vertices[triangle.edge2.vi2];
			triangle.Update( i1, i2, i3, Vector3.Cross(i2-i1, i3-i1) );
		}
	}

	// this needs to be manually called when PointID's are needed
	public void AssignPointIDs()
	{
		int pointID = 0;
		List<MeshEdge> points = new List<MeshEdge>();
		// Edges whose endpoints match within MeshEdge.E share a pointID. Ids run densely from 0 in
		// first-seen order, and the scan is quadratic in edge count.
		for( int i = 0, imax = edges.Count; i < imax; i++ )
		{
			MeshEdge edge = edges[i];
			bool set = true;
			for( int j = 0, jmax = points.Count; j < jmax; j++ )
			{
				MeshEdge target = points[j];
				if( edge.ComparePoints(target) )
				{
					edge.pointID = target.pointID;
					set = false;
					break;
				}
			}
			
			// nothing found
			if( set )
			{
				edge.pointID = pointID++;
				points.Add( edge );
			}
		}
	}

	// get the silouhette represented by
	// a serie of line strip positions
	public List<Vector3> GetSilouhette( Transform target, Camera cam )
	{
		Vector3 viewPos = target.InverseTransformPoint(cam.transform.position);
		List<MeshEdge> outline = GetSilouhetteEdges( viewPos );
		List<Vector3> points = new List<Vector3>();
		if( edgeLookup.Count > 0 )
		{
			// Adds two world points per edge, so the list holds pairs rather than a continuous
			// strip.
			foreach( MeshEdge e in outline )
			{
				points.Add( target.TransformPoint(e.i1) );
				points.Add( target.TransformPoint(e.i2) );
			}
		}
		return points;
	}

	// gets the edges from the silouhette
	public List<MeshEdge> GetSilouhetteEdges( Transform target, Camera cam, bool strip = false )
	{
		Vector3 viewPos = target.InverseTransformPoint(cam.transform.position);
		return GetSilouhetteEdges (viewPos, strip);
	}
	
	// based on an view direction
	// gets the silouhette edges using the
	// faces topology data
	public List<MeshEdge> GetSilouhetteEdges( Vector3 viewPos, bool strip = false )
	{
		Dictionary<int,int> mask = new Dictionary<int, int> ();
		// The position is used as a direction from the local origin.
		viewPos = viewPos.normalized;
		
		for (int i = 0, imax = triangles.Count; i < imax; i++) 
		{
			MeshTriangle triangle = triangles [i];
			Vector3 N = triangle.normal;
			// Only triangles passing this test are counted. A count of 1 means the edge borders
			// exactly one of them.
			if( Vector3.Dot (N, -viewPos) >= 0 )
			{
				if( mask.ContainsKey( triangle.edge1.id ) ) mask[ triangle.edge1.id ]++;
				else mask.Add( triangle.edge1.id, 1 );

				if( mask.ContainsKey( triangle.edge2.id ) ) mask[ triangle.edge2.id ]++;
				else mask.Add( triangle.edge2.id, 1 );

				if( mask.ContainsKey( triangle.edge3.id ) ) mask[ triangle.edge3.id ]++;
				else mask.Add( triangle.edge3.id, 1 );
			}
		}
		
		// the storing of MeshEdges direct might be ineffecient
		// but its only the silouhette edges which is kinda fine..
		List<MeshEdge> output = new List<MeshEdge>();
		// Follows dictionary order, so edges come out in no fixed order.
		foreach( KeyValuePair<int,int> pair in mask )
		{
			if( pair.Value == 1 )
			{
				output.Add( edgeLookup[ pair.Key ] );
			}
		}
		// Strip drops edges whose endpoints match within E. With CompareType.Indices, seam edges
		// at the same position carry different ids and would otherwise repeat.
		return strip ? Strip( output ) : output;
	}

	// okay this is a pretty fast / efficient function
	// but it ends up double drawing because it just gets the edge
	// for any faces it couldnt split, some edges are returned twice
	// since if your only checking normal directions on edges, its unlikely
	// you will detect an edge that doesnt exist...
	public List<MeshEdge> GetSilouhetteEdgesFromFaces( Vector3 viewPos )
	{
		// Empty unless faces were built with createFaces. Each face holds at least one triangle
		// from its constructor.
		List<MeshEdge> output = new List<MeshEdge> ();
		viewPos = viewPos.normalized;
		
		for (int i = 0, imax = faces.Count; i < imax; i++) 
		{
			MeshFace face = faces [i];
			MeshTriangle triangle = face.triangles[0];
			Vector3 N = triangle.normal;
			if( Vector3.Dot (N, -viewPos) >= 0 )
			{
				output.AddRange (face.outerEdges);
			}
		}
		
		return output;
	}
	
	// generate an uid for each edge
	private void AssignEdgeID( ref int id, MeshEdge edge, List<MeshEdge> edges )
	{
		// IndexOf goes through MeshEdge.Equals as a linear scan, so building edges is quadratic.
		// edgeLookup keeps the first instance for each id.
		int idx = edges.IndexOf (edge);
		if (idx == -1) 
		{
			edge.id = id;
			edges.Add( edge );
			edgeLookup.Add( id, edge );
			id++;
		}
		else 
		{
			edge.id = edges[idx].id;
		}
	}

	private List<MeshEdge> Strip( List<MeshEdge> edges )
	{
		List<MeshEdge> filtered = new List<MeshEdge>();
		for( int i = 0, imax = edges.Count; i < imax; i++ )
		{
			MeshEdge edge = edges[i];
			bool set = true;
			for( int j = 0, jmax = filtered.Count; j < jmax; j++ )
			{
				MeshEdge target = filtered[j];
				if( edge.ComparePoints(target) )
				{
					set = false;
					break;
				}
			}
			
			// nothing found
			if( set )
			{
				filtered.Add( edge );
			}
		}
		return filtered;
	}
}
