/*
 * Angle wrapping and 2D geometry in the x-y plane: tests of whether the segment from A to B hits
 * another segment, a circle, a rectangle or a set of edges, and where. RectIntersection turns the
 * rectangle into edge pairs for PolygonIntersection, which runs LineIntersection on each edge and
 * keeps the hit nearest A.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UtilsMath
{
	/// <summary>
	/// Ninety degrees in radians.
	/// </summary>
	public const float kRAD90 = Mathf.PI * 0.5f;

	public static float WrapAngle( float angle )
	{
		// % keeps the sign, so negatives need +360: -30 becomes 330 and 725 becomes 5, always in
		// [0, 360).
		angle %= 360;
		if (angle < 0)
			angle += 360;
		return angle;
	}

	public static float GetAngleDistance( float angle, float targetAngle )
	{
		float difference = WrapAngle (targetAngle);
		float current = WrapAngle (angle);
		// Measures only in the increasing direction: from 350 to 10 gives 20, from 10 to 350 gives
		// 340.
		difference = (difference < current) ? difference + 360 : difference;
		return difference - current;
	}

	// interesting..
	public static float GetScalarBetween( float value, float min, float max )
	{
		// 5 in [0, 10] gives 0.5; not clamped, so values outside the range give results below 0 or
		// above 1.
		return (value - min) / (max - min);
	}

	public static bool LineIntersection( Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out Vector3 intersection )
	{
		// On any miss the out value stays at b2.
		intersection = b2;
		
		Vector3 delta_A = a2 - a1;
		Vector3 delta_B = b2 - b1;
		// 2D cross product of the two directions; zero means parallel or collinear, reported as no
		// hit.
		float denominator = (delta_A.x*delta_B.y - delta_A.y*delta_B.x);
		
		if( denominator == 0 )
		{
			return false;
		}
		
		Vector3 inter = b1 - a1;
		// ratioA is the fraction along A and ratioB the fraction along B; both must be in [0, 1]
		// for the segments to meet. Example: A (0,0)-(2,0) and B (1,-1)-(1,1) give denominator 4,
		// both ratios 0.5, hit at (1,0).
		float ratioA = (inter.x*delta_B.y - inter.y*delta_B.x) / denominator; 
		if( ratioA < 0 || ratioA > 1 )
		{
			return false;
		}
		
		float ratioB = (inter.x*delta_A.y - inter.y*delta_A.x) / denominator;
		if( ratioB < 0 || ratioB > 1 )
		{
			return false;
		}

		// set the value
		intersection = a1 + ratioA * delta_A;
		return true;
	}

	public static bool LineIntersectionDelta( Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out float delta )
	{
		// Same test as LineIntersection, but gives back the fraction along A, or -1 on a miss.
		delta = -1;
		
		Vector3 delta_A = a2 - a1;
		Vector3 delta_B = b2 - b1;
		float denominator = (delta_A.x*delta_B.y - delta_A.y*delta_B.x);
		
		if( denominator == 0 )
		{
			return false;
		}
		
		Vector3 inter = b1 - a1;
		float ratioA = (inter.x*delta_B.y - inter.y*delta_B.x) / denominator; 
		if( ratioA < 0 || ratioA > 1 )
		{
			return false;
		}
		
		float ratioB = (inter.x*delta_A.y - inter.y*delta_A.x) / denominator;
		if( ratioB < 0 || ratioB > 1 )
		{
			return false;
		}
		
		// set the value
		delta = ratioA;
		return true;
	}

	// detect intersection with a rectangle
	public static bool RectIntersection( Vector3 A, Vector3 B, Rect rect, ref Vector3 hitPoint )
	{
		// Each pair of points is one edge (bottom, right, top, left), the layout
		// PolygonIntersection reads; corners repeat because edges share no points.
		List<Vector3> poly = new List<Vector3> ();
		poly.Add (new Vector3 (rect.min.x, rect.min.y, 0));
		poly.Add (new Vector3 (rect.max.x, rect.min.y, 0));

		poly.Add (new Vector3 (rect.max.x, rect.min.y, 0));
		poly.Add (new Vector3 (rect.max.x, rect.max.y, 0));
		
		poly.Add (new Vector3 (rect.max.x, rect.max.y, 0));
		poly.Add (new Vector3 (rect.min.x, rect.max.y, 0));

		poly.Add (new Vector3 (rect.min.x, rect.max.y, 0));
		poly.Add (new Vector3 (rect.min.x, rect.min.y, 0));

		return PolygonIntersection (A,B,poly,ref hitPoint);
	}

	public static bool CircleIntersection( Vector3 A, Vector3 B, Vector3 C, float radius, ref Vector3 hitPoint )
	{
		// Putting A + u(B - A) into the circle equation around C gives a·u² + b·u + c = 0 in x and
		// y.
		float a = ((B.x - A.x) * (B.x - A.x)) + ((B.y - A.y) * (B.y - A.y));
		float b = 2 * ( ((B.x - A.x) * (A.x - C.x)) + ((B.y - A.y) * (A.y - C.y)) );
		float c = C.x*C.x + C.y*C.y + A.x*A.x + A.y*A.y - 2 * (C.x*A.x + C.y*A.y) - radius*radius;
		float i = ( b * b ) - ( 4 * a * c );
		
		// A zero discriminant, a tangent, also counts as a miss.
		if ( i <= 0 ) 
		{
			// no intersection..
			return false;
		}
		
		float s = Mathf.Sqrt(i);
		float u1 = ( -b + s ) / ( 2 * a );
		float u2 = ( -b - s ) / ( 2 * a );
		
		// Neither root lies on the segment, e.g. a segment wholly inside the circle or stopping
		// short of it.
		if( ( u1 < 0 || u1 > 1 ) && ( u2 < 0 || u2 > 1 ) )
		{
			return false;
		}
		
		// u2 is the smaller root, the crossing nearer A, so it wins when both lie on the segment.
		if( 0 <= u2 && u2 <= 1 )
		{
			// intersect @ b1
			hitPoint = Vector3.Lerp(A, B, u2);
		}
		else if( 0 <= u1 && u1 <= 1 ) 
		{
			// intersect @ b0
			hitPoint = Vector3.Lerp(A, B, u1);
		}
		// hitPoint is written only on a hit.
		return true;
	}

	// no bounding ?
	// sort of like a bounding line area
	public static bool PolygonIntersection( Vector3 A, Vector3 B, List<Vector3> polygon, ref Vector3 intersectionPoint )
	{
		bool found = false;
		float curDist = float.MaxValue;
		// Stays at B when no edge is hit.
		intersectionPoint = B;
		// The list holds separate edges as point pairs, not a vertex loop, so its count must be
		// even.
		for( int i = 0, imax = polygon.Count; i < imax; i+=2 )
		{
			Vector3 b1 = polygon[i];
			Vector3 b2 = polygon[i+1];
			Vector3 intersect = Vector3.zero;
			if( LineIntersection(A, B, b1, b2, out intersect) )
			{
				found = true;
				// Vector2 drops z, so nearness is measured in the x-y plane.
				float dist = Vector2.Distance(intersect, A);
				if( dist < curDist )
				{
					intersectionPoint = intersect;
					curDist = dist;
				}
			}
		}
		return found;
	}
}
