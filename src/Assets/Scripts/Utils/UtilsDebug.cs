/*
 * Outlines a Rect as four debug lines on the plane at depth z, going round its corners in order.
 */
using UnityEngine;

public static class UtilsDebug
{
	/// <summary>
	/// time is the line duration passed to Debug.DrawLine; with 0 the outline shows for one frame.
	/// </summary>
	public static void DrawRect( Rect b, Color color, float time = 0, float z = 0 )
	{
		Debug.DrawLine (new Vector3 (b.xMin, b.yMin, z), new Vector3 (b.xMax, b.yMin, z), color, time);
		Debug.DrawLine (new Vector3 (b.xMax, b.yMin, z), new Vector3 (b.xMax, b.yMax, z), color, time);
		Debug.DrawLine (new Vector3 (b.xMax, b.yMax, z), new Vector3 (b.xMin, b.yMax, z), color, time);
		Debug.DrawLine (new Vector3 (b.xMin, b.yMax, z), new Vector3 (b.xMin, b.yMin, z), color, time);
	}
}
