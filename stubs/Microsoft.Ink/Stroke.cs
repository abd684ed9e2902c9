/*
 * Stand-in for the Windows ink library (Microsoft.Ink): a stroke, a collection of strokes, their
 * drawing attributes and packet properties, with only the members that TorvoZo calls. Points are
 * in ink space (HIMETRIC, 2540 to the inch).
 */
using System;
using System.Collections;
using System.Drawing;

namespace Microsoft.Ink
{
	public class PacketProperty
	{
		internal static readonly Guid X = Guid.NewGuid();
		internal static readonly Guid Y = Guid.NewGuid();
		public static readonly Guid NormalPressure = Guid.NewGuid();
	}

	public class DrawingAttributes
	{
		public Color Color = Color.Black;
		// In ink units.
		public float Width = 53;
		public bool FitToCurve = false;
		public bool IgnorePressure = false;
		public bool AntiAliased = true;

		public DrawingAttributes Clone()
		{
			return (DrawingAttributes)MemberwiseClone();
		}
	}

	public class Stroke
	{
		private int id;
		private Point[] points;
		private DrawingAttributes drawingAttributes = new DrawingAttributes();

		internal Stroke(int id, Point[] points)
		{
			this.id = id;
			SetPoints(points);
		}

		public int Id
		{
			get
			{
				return id;
			}
		}

		// The getter gives the stroke's own attributes, so that changes to them show when drawn.
		public DrawingAttributes DrawingAttributes
		{
			get
			{
				return drawingAttributes;
			}
			set
			{
				drawingAttributes = value;
			}
		}

		public Point[] GetPoints()
		{
			return (Point[])points.Clone();
		}

		public Point GetPoint(int index)
		{
			return points[index];
		}

		public void SetPoints(Point[] points)
		{
			this.points = (Point[])points.Clone();
		}

		// A stroke made from points carries X and Y only, no pressure.
		public Guid[] PacketDescription
		{
			get
			{
				return new Guid[] {PacketProperty.X, PacketProperty.Y};
			}
		}

		public int[] GetPacketValuesByProperty(Guid property)
		{
			if (property != PacketProperty.X && property != PacketProperty.Y)
				throw new ArgumentException("The stroke has no such packet property.");
			int[] ans = new int[points.Length];
			for (int i = 0; i != points.Length; i++)
				ans[i] = property == PacketProperty.X ? points[i].X : points[i].Y;
			return ans;
		}
	}

	public class Strokes : IEnumerable
	{
		private ArrayList list = new ArrayList();

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public Stroke this[int index]
		{
			get
			{
				return (Stroke)list[index];
			}
		}

		public void Add(Stroke st)
		{
			list.Add(st);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
