/*
 * Caches one MeshTopology per string key so a mesh is scanned once and shared by later callers.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MeshTopologyManager
{
	public const string kMeshInformation = "mInfo";
	public const string kMeshReceiver = "mReceiver";
	public const string kMeshCell = "mCell";
	public const string kMeshRadial = "mRadial";
	public const string kMeshBooster = "mBooster";

	private static Dictionary<string, MeshTopology> _topologies = new Dictionary<string, MeshTopology>();

	public static MeshTopology GetTopologyForMesh( string meshID, Mesh mesh, MeshEdge.CompareType compareType = MeshEdge.CompareType.Points, bool createFaces = false, bool assignIDS = false )
	{
		// A cached entry is returned as is, ignoring mesh, compareType, createFaces and assignIDS
		// on later calls.
		if (_topologies.ContainsKey (meshID)) 
		{
			return _topologies[meshID];
		}

		MeshTopology tp = new MeshTopology (mesh, compareType, createFaces);
		if( assignIDS ) tp.AssignPointIDs ();
		_topologies.Add (meshID, tp);
		return tp;
	}
}
