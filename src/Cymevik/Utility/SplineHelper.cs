/*
 * Static interpolation helpers: a four-point cubic that also returns its slope, and linear blends
 * for floats and vectors. GetQuadData runs the cubic on x and y separately and packs the position
 * into x,y and the derivative into z,w.
 */
using UnityEngine;

namespace Cymevik.Utility
{
	public class SplineHelper
	{
		// returns Vector4 data x and y: position, z and w: derivative
		public static Vector4 GetQuadData( Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float mu )
		{
			Vector2 u = Interpolate( p0.x, p1.x, p2.x, p3.x, mu );
			Vector2 v = Interpolate( p0.y, p1.y, p2.y, p3.y, mu );
			return new Vector4( u.x, v.x, u.y, v.y );
		}

		public static Vector3 GetSimpleData(Vector3 p0, Vector3 p1, float factor)
		{
			float invF = 1f - factor;
			// Only x and z are blended; y is copied from p0 unchanged.
			return new Vector3( p0.x * invF + p1.x * factor, p0.y, p0.z * invF + p1.z * factor );
		}
		
		public static float GetSingleData(float f0, float f1, float factor)
		{
			return f0 + ((f1-f0) * factor);
		}
		
		public static Vector3 VectorFilter(Vector3 o, Vector3 n, float factor)
		{
			return (1f - factor) * o + factor * n;
		}
		
		/// <summary>
		/// Cubic evaluated between y1 and y2. At mu 0 the value is d = y1, and at mu 1 it is
		/// a+b+c+d = y2. The second component is the derivative 3a·mu²+2b·mu+c.
		/// </summary>
		public static Vector2 Interpolate( float y0, float y1, float y2, float y3, float mu ) 
		{
			float a, b, c, d;
			float mu2 = mu*mu;
			a = y3 - y2 - y0 + y1;
			b = y0 - y1 - a;
			c = y2 - y0;
			d = y1;
			
			return new Vector2( a*mu*mu2 + b*mu2 + c*mu + d, 3*a*mu2 + 2*b*mu + c );
		}
	}
}
