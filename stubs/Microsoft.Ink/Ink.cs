/*
 * Stand-in for the Windows ink library (Microsoft.Ink), which needs Windows and is served by no
 * registry. It holds only the members that TorvoZo calls. The clipboard carries strokes in a
 * text format of its own: a line a stroke, with its colour, its width and its points.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Ink
{
	public enum InkClipboardFormats
	{
		Default
	}

	public enum InkClipboardModes
	{
		Default
	}

	public class Ink
	{
		private const string ClipboardFormat = "Microsoft.Ink.Strokes";
		private Strokes strokes = new Strokes();
		// Ids are never reused, not even after DeleteStrokes.
		private int nextId = 1;

		public Strokes Strokes
		{
			get
			{
				return strokes;
			}
		}

		public Stroke CreateStroke(Point[] points)
		{
			Stroke st = new Stroke(nextId++, points);
			strokes.Add(st);
			return st;
		}

		public Strokes CreateStrokes()
		{
			return new Strokes();
		}

		public void DeleteStrokes()
		{
			strokes = new Strokes();
		}

		public void ClipboardCopy(Strokes strokes, InkClipboardFormats formats, InkClipboardModes modes)
		{
			StringBuilder sb = new StringBuilder();
			foreach (Stroke st in strokes)
			{
				sb.Append(st.DrawingAttributes.Color.ToArgb());
				sb.Append(' ').Append(st.DrawingAttributes.Width.ToString("R", CultureInfo.InvariantCulture));
				foreach (Point p in st.GetPoints())
					sb.Append(' ').Append(p.X).Append(' ').Append(p.Y);
				sb.Append('\n');
			}
			Clipboard.SetData(ClipboardFormat, sb.ToString());
		}

		public bool CanPaste()
		{
			return Clipboard.ContainsData(ClipboardFormat);
		}

		public Strokes ClipboardPaste()
		{
			Strokes ans = new Strokes();
			string data = Clipboard.GetData(ClipboardFormat) as string;
			if (data == null)
				return ans;
			foreach (string line in data.Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] f = line.Split(' ');
				Point[] pts = new Point[(f.Length - 2) / 2];
				for (int i = 0; i != pts.Length; i++)
					pts[i] = new Point(int.Parse(f[2 + 2 * i]), int.Parse(f[3 + 2 * i]));
				Stroke st = CreateStroke(pts);
				st.DrawingAttributes.Color = Color.FromArgb(int.Parse(f[0]));
				st.DrawingAttributes.Width = float.Parse(f[1], CultureInfo.InvariantCulture);
				ans.Add(st);
			}
			return ans;
		}
	}
}
