/*
 * Blends numbers, points, colours and whole point or value arrays by a parameter t, and resamples
 * arrays. GetValue and GetPoint read an array at a fractional position from 0 to 1 by scaling it
 * onto the index range and blending the two neighbouring entries. GetFIndex gives each destination
 * slot its position, so array blending and resampling read every source at matching positions. The
 * arc-length routines add up segment distances so that points can be placed evenly along a
 * polyline instead of evenly by index.
 */
using System;
using Microsoft.Ink;
using System.Drawing;

namespace TorvoZo
{
	/// <summary>
	/// <para>In this class, &quot;t&quot; is short for &quot;interpolation parameter&quot;.</para>
	/// <para>For interpolation there is a 'parameter' value between 0 and 1. When
	/// it is 0, then typically the result will be the 'from' argument. When it is 1,
	/// the result will be the 'to' argument.</para>
	/// </summary>
	public class InkInterp
	{
		// Linear interpolation functions
		public static int Interp(int from, int to, float t) { return (int)((to - from) * t) + from; }
		public static float Interp(float from, float to, float t) { return from + t * (to - from); }
		public static Point Interp(Point from, Point to, float t)
		{
			from.X = Interp(from.X, to.X, t);
			from.Y = Interp(from.Y, to.Y, t);
			return from;
		}
		public static Point[] Interp(Point[] from, Point[] to, float t)
		{
			// The result length is itself interpolated, so every input is resampled to that count;
			// for example, 4 and 8 points at t=0.5 give 6.
			Point[] ans = new Point[Interp(from.Length, to.Length, t)];
			Interp(from, to, t, ans);
			return ans;
		}
		public static int GetValue(int[] values, float at)
		{
			int index;

			index = values.Length-1;
			// Worked example: with 5 values, at=0.3 scales to 1.2, giving index 1 and fraction
			// 0.2, which blends values[1] and values[2]. An at of 1 lands on the last index and
			// returns that value directly, so no read goes past the end.
			at = at * index;
			index = (int)at;
			at = at - index;
			if (index == values.Length - 1)
				return values[values.Length - 1];
			if (at == 0)
				return values[index];
			return Interp(values[index], values[index+1], at);
		}
		public static Point GetPoint(Point[] pts, float at)
		{
			int index;

			index = pts.Length-1;
			at = at * index;
			index = (int)at;
			at = at - index;
			if (index == pts.Length - 1)
				return pts[pts.Length - 1];
			if (at == 0)
				return pts[index];
			return Interp(pts[index], pts[index+1], at);
		}
		public static float GetFIndex(int[] ar, int i)
		{
			// Slot i of n maps to i/(n-1), so the first slot samples position 0 and the last
			// samples position 1.
			return (float)i/(ar.Length-1);
		}
		public static float GetFIndex(Point[] ar, int i)
		{
			return (float)i/(ar.Length-1);
		}
		public static void Interp(Point[] from, Point[] to, float t, Point[] ans)
		{
			float index;

			for (int i = 0; i != ans.Length; i++)
			{
				index = GetFIndex(ans, i);
				ans[i] = Interp(GetPoint(from, index), GetPoint(to, index), t);
			}
		}
		public static byte Interp(Byte from, Byte to, float t)
		{
			// Both branches measure from the smaller byte so the difference stays non-negative;
			// for example, from 200 to 100 at t=0.25 gives 100+75=175.
			if (to > from)
			{
				t = t * (to-from);
				return (byte)(from + (byte)t);
			}
			else if (to == from)
			{
				return to;
			}
			else
			{
				t = 1-t;
				t = t * (from - to);
				return (byte)(to + (byte)t);
			}
		}
		public static Color Interp(
			Color from, 
			Color to, 
			float t)
		{
			// Only R, G and B are blended, and this Color.FromArgb overload returns a fully opaque
			// colour.
			return Color.FromArgb(
				Interp((int)from.R, 
						(int)to.R, 
						t), 
				Interp((int)from.G,
						 (int)to.G,
						t),
				Interp((int)from.B,
						(int)to.B,
						t));
		}
		public static void  Interp(int[] from,
									int[] to,
									float t,
									int[] ans)
		{
			float index;

			for (int i = 0; i != ans.Length; i++)
			{
				index = GetFIndex(ans, i);
				ans[i] = Interp(GetValue(from, index),
								GetValue(to, index),
								t);
			}
		}
		public static void ResampleLine(
			Point[] from,
			Point[] to)
		{
			float f;

			for (int i = 0; i != to.Length; i++)
			{
				f = GetFIndex(to, i);
				to[i] = GetPoint(from, f);
			}
		}
		public static void ResampleArray(
			int[] from,
			int[] to)
		{
			float f;

			for (int i = 0; i != to.Length; i++)
			{
				f = GetFIndex(to, i);
				to[i] = GetValue(from, f);
			}
		}

		public static float Dist(Point from, Point to)
		{
			// Point is a struct, so from is a local copy and changing it does not affect the
			// caller.
			from.X = from.X - to.X;
			from.Y = from.Y - to.Y;
			return (float)Math.Sqrt( from.X * from.X + from.Y * from.Y );
		}

		public static float LineLength(Point[] pts)
		{
			float leng;

			leng = 0;
			for (int i = 0; i+1 < pts.Length; i++)
				leng = leng + Dist(pts[i],pts[i+1]);
			return leng;
		}	

		public static Point GetLengthwisePoint(Point[] pts, float at)
		{
			int i;
			float leng, seglen=0;

			i = 0;
			leng = 0;
			// Walks segment by segment until the running length reaches at, and returns the last
			// point if the line ends first. Example: for (0,0),(10,0),(10,10) and at=15, the loop
			// stops at i=2 with leng=20, giving fraction 0.5 and the point (10,5).
			while (leng  <  at)
			{
				if (i+1 == pts.Length)
					return pts[pts.Length-1];
				seglen = Dist(pts[i], pts[i+1]);
				leng = leng + seglen;
				i++;
			}

			if (leng == at) return pts[i];
		
			at = (at-(leng-seglen))/seglen;

			return Interp(pts[i-1], pts[i], at);
		}	

		public static void LengthwiseResample(Point[] from, Point[] to)
		{
			float leng;
			leng = LineLength(from);
			float segsize;
			// A spacing of total/(n-1) puts the first sample at length 0 and the last at the full
			// length. The array to must hold at least from.Length points.
			segsize=leng/(from.Length-1);
			int i = 0;
			
			for ( i = 0; i!=from.Length; i++)
			{
				to[i] = GetLengthwisePoint(from, segsize*i);
			}
		}
	}
}
