/*
 * Represents one keyframe of a stroke path: its points, optional pressure, colour, width and start
 * time. Its end time comes from the next keyframe or from the path's end. FromStroke captures an
 * Ink stroke and spaces its points evenly along its length, and ToStroke turns the keyframe back
 * into Ink. The Interp and QuickToStroke methods blend or copy keyframes point by point through
 * InkInterp.
 */
using Microsoft.Ink;
using System.Drawing;

namespace TorvoZo
{
	/// <summary>
	/// A wrapper around the Ink stroke to make animating it easier. It has a 
	/// reference back to the parent path, so it can easily figure out what
	/// its end time is (the starting time of the following stroke, or the end
	/// of the path itself).
	/// </summary>
	internal class StrokeIT
	{
		public float StartTime;
		public Point[] Points;
		public int[] Pressure;
		/// <summary>
		/// Must be set before EndTime or IndexInPath is read; the parameterless constructors leave
		/// it null.
		/// </summary>
		public StrokePath Path;
		public Color Colour;
		public float Width;

		public float EndTime
		{
			get
			{
				int i = Mem.GetIndex(Path.StrokesIT, this);
				// Example: with keyframes starting at 0, 2 and 5, the one at 2 ends at 5. The last
				// keyframe ends at the path's EndTime only when DoesEnd is set; otherwise the
				// result is -1.
				if (i<0) return -1;
				if (i+1 < Path.StrokesIT.Length)
					return Path.StrokesIT[i+1].StartTime;
				else
				{
					if (Path.DoesEnd)
						return Path.EndTime;
					else
						return -1;
				}
			}
		}

		public int IndexInPath
		{
			get
			{
				for (int i = 0; i != Path.StrokesIT.Length; i++)
					if (Path.StrokesIT[i] == this) return i;
				return -1;
			}
		}

		public void Move(Point delta)
		{
			Point p;
			for (int i = 0; i != Points.Length; i++)
			{
				// Point is a struct, so each element is copied, shifted and written back.
				p = Points[i];
				p.X = p.X + delta.X;
				p.Y = p.Y + delta.Y;
				Points[i] = p;
			}
		}

		public void LengthwiseResample()
		{
			Point[] pts;
			pts = new Point[Points.Length];
			InkInterp.LengthwiseResample(Points, pts);
			Points = pts;
		}

		public void FromStroke(Stroke st)
		{			
			Points = st.GetPoints();
			LengthwiseResample();
			DrawingAttributes da = st.DrawingAttributes;
			Colour = da.Color;
			Width = da.Width;
			this.Pressure = null;
			// Pressure is fetched only when the stroke's packets carry NormalPressure; otherwise
			// it stays null.
			for (int i = 0; i < st.PacketDescription.Length; i++)
				if (st.PacketDescription[i] == PacketProperty.NormalPressure)
				{
					this.Pressure = st.GetPacketValuesByProperty(PacketProperty.NormalPressure);
					break;
				}
		}

		public void AddToInk(Ink to)
		{
			// Only the points are passed on, so no width or colour is set here, unlike in
			// ToStroke.
			to.CreateStroke(Points);
		}

		public void QuickToStroke(StrokeIT other)
		{
			// Resamples into the existing arrays of other, so other keeps its own point count.
			InkInterp.ResampleLine(this.Points, other.Points);
			if (this.Pressure != null && other.Pressure != null)
				InkInterp.ResampleArray(this.Pressure, other.Pressure);

			other.Width = this.Width;
			other.Colour = this.Colour;
		}

		public Stroke ToStroke(Ink ink)
		{
			Stroke st = ink.CreateStroke(Points);
			DrawingAttributes da = st.DrawingAttributes;
			da.Width = Width;
			da.Color = Colour;
			st.DrawingAttributes = da;
			return st;

		}

		public static Stroke Interp(StrokeIT from, StrokeIT to, float t, Ink ink)
		{
			// The point count is blended between both inputs. The result is built without a
			// pressure array, so the overload below skips pressure in this case.
			StrokeIT ans = new StrokeIT(InkInterp.Interp(from.Points.Length, to.Points.Length, t), false);

			Interp(from, to, t, ans);

			return ans.ToStroke(ink);
		}

		public static void Interp(StrokeIT from, StrokeIT to, float t, StrokeIT ans)
		{
			InkInterp.Interp(from.Points, to.Points, t, ans.Points);
			if (from.Pressure != null && to.Pressure != null && ans.Pressure != null)
				InkInterp.Interp(from.Pressure, to.Pressure, t, ans.Pressure);
			ans.Width = InkInterp.Interp(from.Width, to.Width, t);
			ans.Colour = InkInterp.Interp(from.Colour, to.Colour, t);
		}

		public StrokeIT()
		{
			StartTime = 0;
			Points = new Point[0];
			this.Width = 3;
			Colour = Color.Black;
			this.Pressure = null;
		}
		public StrokeIT(int numpoints, bool haspressure)
		{
			StartTime = 0;
			Points = new Point[numpoints];
			if (!haspressure) 
				Pressure = null;
			else
				Pressure = new int[numpoints];
			Width = 3;
			Colour = Color.Black;
		}
		public StrokeIT(StrokePath path) : this()
		{
			Path = path;
		}
	}
}
