/*
 * Assorted helpers: a millisecond clock, UTF-8 conversion, loading and cloning prefabs from
 * Resources, recursive layer and bounds walks over a transform hierarchy, small vector edits and
 * URL host lookup.
 */
using System;
using System.Text;
using UnityEngine;

public static class UtilsGeneric
{
	public static long currentTimeStamp
	{  
		get  
		{  
			// Milliseconds since the Unix epoch in UTC.
			return (long)(DateTime.UtcNow -  new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;  
		}  
	}  

	public static byte[] GetBytes( string str )
	{
		return Encoding.UTF8.GetBytes (str);
	}

	public static string GetString( byte[] byteArray )
	{
		return Encoding.UTF8.GetString (byteArray);
	}

	public static Transform LoadTransform(string resource)
	{
		// The resource must load as a GameObject; otherwise the cast yields null and .transform
		// throws.
		return (Resources.Load (resource) as GameObject).transform;
	}

	public static Transform InstantiateResource(string resource)
	{
		return (UnityEngine.Object.Instantiate(LoadTransform (resource)) as Transform).transform;
	}

	public static T InstantiateResource<T>(string resource) where T : Component
	{
		// Clones the prefab, then looks for T on the clone's root only, giving null if the root
		// lacks it.
		return (UnityEngine.Object.Instantiate(LoadTransform (resource)) as Transform).GetComponent<T>();
	}

	public static T Instantiate<T>(Transform prefab) where T : Component
	{
		return (UnityEngine.Object.Instantiate(prefab) as Transform).GetComponent<T>();
	}

	public static T InstantiateType<T>(string name = null) where T : Component
	{
		// Creates an empty GameObject in the scene and attaches a new T.
		GameObject go = new GameObject(name);
		return go.AddComponent<T>();
	}

	public static void SetLayer( Transform t, string layer )
	{
		SetLayer (t, LayerMask.NameToLayer (layer));
	}

	public static void SetLayer( this Transform t, int layer )
	{
		t.gameObject.layer = layer;
		for (int i = 0, imax = t.childCount; i < imax; i++) {
			// Recurses depth-first, so every descendant gets the layer, not just direct children.
			SetLayer (t.GetChild (i), layer);
		}
	}

	public static Vector3 SnapToPixel( this Vector3 v )
	{
		// Rounds only x and y; z is kept for depth.
		v.x = Mathf.Round (v.x);
		v.y = Mathf.Round (v.y);
		return v;
	}

	public static Vector3 SetZ (this Vector3 v, float z)
	{
		v.z = z;
		return v;
	}

	public static Bounds GetFullBounds( Transform t, Bounds b )
	{
		// The bounds passed in are the starting point and always stay inside the result, since
		// Encapsulate only grows them.
		if( t.renderer != null ) b.Encapsulate( t.renderer.bounds );
		for (int i = 0, imax = t.childCount; i < imax; i++) 
		{
			b = GetFullBounds(t.GetChild(i), b);
		}
		return b;
	}

	public static Rect BoundsToRect( Bounds b )
	{
		return Rect.MinMaxRect(b.min.x, b.min.y, b.max.x, b.max.y);
	}

	public static string GetHostName( string url )
	{
		// new Uri throws UriFormatException for a relative or malformed URL.
		Uri uri = new Uri(url);
		return uri.Host;
	}
}
