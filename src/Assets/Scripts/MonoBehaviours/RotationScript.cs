/*
 * Spins the object around a local axis, one full turn every timeToRotate seconds.
 */
using UnityEngine;

public class RotationScript : MonoBehaviour 
{
	public float timeToRotate = 90.0f;
	public Vector3 axis = Vector3.up;
	
	protected void Update () 
	{
		// Degrees for this frame: 90 seconds per turn is 4 degrees per second, scaled by frame
		// time.
		float speed = 360.0f / timeToRotate * Time.deltaTime;
		transform.Rotate( axis, speed, Space.Self );
	}
}
