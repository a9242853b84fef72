using UnityEngine;

public static class UtilsCamera 
{
	public static Rect BoundsToScreenRect( Bounds bounds )
	{
		// Uses Camera.main, with z 0 for both corners. y is flipped to a top-left origin: with
		// Screen.height 1080 and cp.y 800, the rect starts at y 280.
		Vector3 cp = Camera.main.WorldToScreenPoint (new Vector3 (bounds.min.x, bounds.max.y, 0) );
		Vector3 cp2 = Camera.main.WorldToScreenPoint (new Vector3 (bounds.max.x, bounds.min.y, 0) );
		return new Rect(cp.x, Screen.height - cp.y, cp2.x - cp.x, cp.y - cp2.y);
	}

	// gets the world space position of the frustrum rect at z plane
	// for a specified camera
	public static Rect GetCameraWorldRect( Camera cam )
	{
		// Screen (0,0) is the bottom-left corner. With screen z 0 the rect has extent only for an
		// orthographic camera.
		Vector3 tl = cam.ScreenToWorldPoint (new Vector3(0, 0, 0));
		Vector3 br = cam.ScreenToWorldPoint (new Vector3(cam.pixelWidth, cam.pixelHeight, 0));
		return new Rect (tl.x, tl.y, br.x - tl.x, br.y - tl.y);
	}

	// a typo of MVP world -> clipspace
	public static Matrix4x4 MVP( Camera cam, Matrix4x4 transformLocalToWorld )
	{
		// Applied right to left: local to world, then to camera, then to clip.
		return cam.projectionMatrix * cam.worldToCameraMatrix * transformLocalToWorld;
	}

	// a typo of MVP clipspace -> world
	public static Matrix4x4 MVPi( Camera cam, Matrix4x4 transformWorldToLocal )
	{
		return transformWorldToLocal * cam.cameraToWorldMatrix * cam.projectionMatrix.inverse;
	}

	// a typo of MVP world -> clipspace
	public static Matrix4x4 MVP( Matrix4x4 projection, Matrix4x4 worldToCamera, Matrix4x4 transformLocalToWorld )
	{
		return projection * worldToCamera * transformLocalToWorld;
	}

	// a typo of MVP clipspace -> world
	public static Matrix4x4 MVPi( Matrix4x4 projection, Matrix4x4 cameraToWorld, Matrix4x4 transformWorldToLocal )
	{
		return transformWorldToLocal * cameraToWorld * projection.inverse;
	}

	public static Vector3 WorldToScreen( Camera cam, Matrix4x4 localToWorld, Vector3 worldPoint )
	{
		// this is a weird question..
		Matrix4x4 mvp = MVP (cam, localToWorld);
		Vector3 clip = mvp.MultiplyPoint (worldPoint);
		// MultiplyPoint divides by w, so clip lies in -1..1. An x of 0 maps to half of pixelWidth,
		// e.g. 960 of 1920. z stays the normalized depth.
		return new Vector3 ((clip.x + 1) / 2 * cam.pixelWidth, (clip.y + 1) / 2 * cam.pixelHeight, clip.z);
	}

	public static Vector3 ScreenToWorld( Camera cam, Matrix4x4 worldToLocal, Vector3 screenPoint )
	{
		// Inverse of WorldToScreen. screenPoint.z must be that same normalized depth, and the
		// result is in the space worldToLocal maps to.
		Vector3 clip = new Vector3 (screenPoint.x / cam.pixelWidth * 2 - 1, screenPoint.y / cam.pixelHeight * 2 - 1, screenPoint.z);
		Matrix4x4 mvpi = MVPi (cam, worldToLocal);
		return mvpi.MultiplyPoint (clip);
	}

	public static Vector3 SwapPointSpace( Camera from, Camera to, Vector3 point, Matrix4x4 localToWorld, Matrix4x4 worldToLocal )
	{
		// this needs converting to and from.. (which has probably been considered...)
		Matrix4x4 mvp = MVP (from, localToWorld);
		Matrix4x4 mvpi = MVPi (to, worldToLocal);
		// Keeps the point's normalized screen position and depth while switching cameras.
		point = mvp.MultiplyPoint( point );
		return mvpi.MultiplyPoint( point );
	}
}
