/*
 * Stand-in for the Windows ink library (Microsoft.Ink): draws strokes with GDI+ and turns ink space
 * (HIMETRIC, 2540 units to the inch) into pixels at the Graphics' DPI and back.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Microsoft.Ink
{
	public class Renderer
	{
		private const float InkPerInch = 2540;

		public void Draw(Graphics g, Stroke stroke)
		{
			DrawingAttributes da = stroke.DrawingAttributes;
			Point[] pts = stroke.GetPoints();
			if (pts.Length < 2)
				return;
			for (int i = 0; i != pts.Length; i++)
				InkSpaceToPixel(g, ref pts[i]);
			SmoothingMode old = g.SmoothingMode;
			g.SmoothingMode = da.AntiAliased ? SmoothingMode.AntiAlias : SmoothingMode.None;
			Pen pen = new Pen(da.Color, Math.Max(1, da.Width * g.DpiX / InkPerInch));
			pen.StartCap = LineCap.Round;
			pen.EndCap = LineCap.Round;
			pen.LineJoin = LineJoin.Round;
			if (da.FitToCurve)
				g.DrawCurve(pen, pts);
			else
				g.DrawLines(pen, pts);
			pen.Dispose();
			g.SmoothingMode = old;
		}

		public void InkSpaceToPixel(Graphics g, ref Point pt)
		{
			pt = new Point((int)Math.Round(pt.X * g.DpiX / InkPerInch), (int)Math.Round(pt.Y * g.DpiY / InkPerInch));
		}

		public void PixelToInkSpace(Graphics g, ref Point pt)
		{
			pt = new Point((int)Math.Round(pt.X * InkPerInch / g.DpiX), (int)Math.Round(pt.Y * InkPerInch / g.DpiY));
		}
	}
}
