/*
 * An edge between two points that also keeps the two vertex indices they came from; Equals matches
 * edges in either direction, by positions within E or by indices, as chosen by the CompareType
 * given at construction, and MeshTopology relies on it through List.IndexOf to merge shared edges.
 */
using UnityEngine;

public class MeshEdge
{
	public const float E = 0.00001f;

	public enum CompareType
	{
		Points,
		Indices
	}

	public int id;
	public int pointID;

	private CompareType _type;
	
	public MeshEdge(Vector3 i1, Vector3 i2, int vi1, int vi2, CompareType type)
	{
		this.i1 = i1;
		this.i2 = i2;
		this.vi1 = vi1;
		this.vi2 = vi2;
		_type = type;
	}

	// cached some data..
	public int vi1 { get; private set; }
	public int vi2 { get; private set; }
	public Vector3 i1 { get; private set; }
	public Vector3 i2 { get; private set; }

	public void Update( Vector3 i1, Vector3 i2 )
	{
		this.i1 = i1;
		this.i2 = i2;
	}

	/// <summary>
	/// Adding both end hashes gives the same value for (a,b) and (b,a), matching the direction-free
	/// comparisons below.
	/// </summary>
	public override int GetHashCode ()
	{
		return i2.GetHashCode () + i1.GetHashCode () + 13;
	}

	public bool CompareIndices( MeshEdge e )
	{
		return (this.vi1 == e.vi1 && this.vi2 == e.vi2) || (this.vi1 == e.vi2 && this.vi2 == e.vi1);
	}

	/// <summary>
	/// Ends closer than E (0.00001) count as the same point, so split vertices at one position
	/// still match.
	/// </summary>
	public bool ComparePoints( MeshEdge e )
	{
		return (Vector3.Distance (e.i1, this.i1) <= E 
		        	&& Vector3.Distance (e.i2, this.i2) <= E) 
		        || (Vector3.Distance (e.i1, this.i2) <= E 
		          	&& Vector3.Distance (e.i2, this.i1) <= E);
	}

	public override bool Equals (object obj)
	{
		if( !(obj is MeshEdge) ) return false;
		MeshEdge e = (MeshEdge)obj;
		return _type == CompareType.Indices ? CompareIndices (e) : ComparePoints (e);
	}
}
