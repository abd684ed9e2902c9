/*
 * Checks InkPathViewer, and MainForm's line selection, on small drawings: copy and paste,
 * rendering and the selection halo, keys made and deleted at a time, ended and deleted paths, and
 * stepping to the next stroke. TwoPaths and Select set up shown strokes and a single selection,
 * and Pixel renders at time 10 into a 100 by 100 bitmap.
 */
namespace TorvoZo
{
	using System.Drawing;
	using Microsoft.Ink;
	using Xunit;

	public class ViewerTests
	{
		// Two paths shown from time 10: one along y = 0 and one along y = 1000.
		private static InkPathViewer TwoPaths()
		{
			InkPathViewer viewer = new InkPathViewer(new InkPath());
			viewer.AddStroke(ModelTests.Line(0), 10, null);
			viewer.AddStroke(ModelTests.Line(1000), 10, null);
			// Fills viewer.Ink with the strokes at 10, which Select indexes.
			viewer.InkAtTime(10);
			return viewer;
		}

		private static void Select(InkPathViewer viewer, int index)
		{
			viewer.ClearSelected();
			viewer.AddStrokeToSelected(viewer.Ink.Strokes[index]);
		}

		[Fact]
		public void PastedStrokesBecomeNewSelectedPaths()
		{
			InkPathViewer viewer = TwoPaths();
			Select(viewer, 1);
			viewer.CopyToClipboard(10, InkClipboardFormats.Default);
			Assert.True(viewer.CanPaste);
			viewer.PasteFromClipboard(20, true);
			// Two paths plus one pasted give 3.
			Assert.Equal(3, viewer.InkPath.Paths.Length);
			Assert.Single(viewer.SelectedStrokes);
			Assert.Same(viewer.InkPath.Paths[2], viewer.StrokeToStrokePath(viewer.SelectedStrokes[0]));
			Assert.Equal(ModelTests.Line(1000).GetPoints(), viewer.SelectedStrokes[0].GetPoints());
			// With nothing selected every stroke shown is copied.
			viewer.ClearSelected();
			viewer.CopyToClipboard(20, InkClipboardFormats.Default);
			viewer.PasteFromClipboard(20, true);
			// All three strokes shown at 20 are copied, so the paste adds 3 more paths, for 6 in
			// all.
			Assert.Equal(6, viewer.InkPath.Paths.Length);
			Assert.Equal(3, viewer.SelectedStrokes.Length);
		}

		private static Color Pixel(InkPathViewer viewer, int x, int y, bool quick)
		{
			Bitmap bm = new Bitmap(100, 100);
			Graphics g = Graphics.FromImage(bm);
			g.Clear(Color.White);
			if (quick)
				viewer.QuickRender(g, 10);
			else
				viewer.Render(g, 10);
			g.Dispose();
			return bm.GetPixel(x, y);
		}

		[Fact]
		public void RenderDrawsStrokesAndHalosTheSelection()
		{
			// 2540 ink units make 96 pixels: the stroke runs along y = 50 pixels, 10 pixels wide.
			InkPathViewer viewer = new InkPathViewer(new InkPath());
			viewer.AddStroke(ModelTests.MakeStroke(Color.Blue, 265, new Point(265, 1323), new Point(2381, 1323)), 10, null);
			Assert.Equal(Color.Blue.ToArgb(), Pixel(viewer, 50, 50, false).ToArgb());
			// y = 58 lies outside the 10-pixel pen (45 to 55) but inside the halo, which turns
			// yellow once the stroke is selected.
			Assert.Equal(Color.White.ToArgb(), Pixel(viewer, 50, 58, false).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), Pixel(viewer, 50, 50, true).ToArgb());
			Select(viewer, 0);
			Assert.Equal(Color.Yellow.ToArgb(), Pixel(viewer, 50, 58, false).ToArgb());
		}

		[Fact]
		public void AKeyMadeHereMovesAloneAndDeletingItRestoresTheInterpolation()
		{
			InkPath ink = new InkPath();
			StrokePath sp = ink.AddStroke(ModelTests.Line(0), 10, null);
			sp.AddStroke(ModelTests.Line(1000), 30);
			sp.CopyToThisTime(20);
			Assert.Equal(3, sp.StrokesIT.Length);
			sp.GetStrokeStartingAt(20).Move(new Point(0, 100));
			// The new key at 20 starts from the interpolated 500 and moves by 100 to 600; the key
			// at 10 stays at 0.
			Assert.Equal(600, sp.GetStrokeAtTime(new Ink(), 20).GetPoint(1).Y);
			Assert.Equal(0, sp.GetStrokeAtTime(new Ink(), 10).GetPoint(1).Y);
			sp.DeleteStrokeIT(sp.GetStrokeStartingAt(20));
			// With the key gone, 20 is again halfway between 0 and 1000.
			Assert.Equal(500, sp.GetStrokeAtTime(new Ink(), 20).GetPoint(1).Y);
			// After the path's end nothing is shown, so no key is made there.
			sp.DoesEnd = true;
			sp.EndTime = 40;
			sp.CopyToThisTime(50);
			Assert.Equal(2, sp.StrokesIT.Length);
		}

		[Fact]
		public void AnEndedPathShowsNothingAfterItsEnd()
		{
			InkPathViewer viewer = TwoPaths();
			StrokePath sp = viewer.StrokeToStrokePath(viewer.Ink.Strokes[0]);
			sp.DoesEnd = true;
			sp.EndTime = 20;
			Assert.Equal(2, viewer.InkAtTime(20).Strokes.Count);
			Assert.Equal(1, viewer.InkAtTime(21).Strokes.Count);
			// Only the other path is shown at 21, so Strokes[0] now belongs to it.
			Assert.NotSame(sp, viewer.StrokeToStrokePath(viewer.Ink.Strokes[0]));
		}

		[Fact]
		public void DeletingASelectedPathDropsItAndTheSelection()
		{
			InkPathViewer viewer = TwoPaths();
			Select(viewer, 0);
			viewer.InkPath.DeletePath(viewer.StrokeToStrokePath(viewer.SelectedStrokes[0]));
			Assert.Equal(1, viewer.InkAtTime(10).Strokes.Count);
			Assert.Equal(1000, viewer.Ink.Strokes[0].GetPoint(0).Y);
			Assert.Empty(viewer.SelectedStrokes);
		}

		[Fact]
		public void NextStrokeFindsTheNextPathWithAKeyAtTheSameTime()
		{
			InkPathViewer viewer = TwoPaths();
			viewer.AddStroke(ModelTests.Line(2000), 5, null);
			Strokes shown = viewer.InkAtTime(10).Strokes;
			Assert.Equal(shown[0].Id, viewer.NextStrokeAtTime(shown[1], 10).Id);
			// The search wraps around, so the second stroke leads back to the first.
			Assert.Equal(shown[1].Id, viewer.NextStrokeAtTime(shown[0], 10).Id);
			// The third path's key starts at 5, so it is passed over; alone, a stroke has no next.
			Assert.Null(viewer.NextStrokeAtTime(shown[2], 10));
		}

		[Fact]
		public void ALineSelectsTheStrokesThatItPassesNear()
		{
			InkPathViewer viewer = TwoPaths();
			Graphics g = Graphics.FromImage(new Bitmap(10, 10));
			// The first stroke lies along y = 0 pixels, the second along y = 38.
			MainForm.SelectByLine(viewer, 10, g, new Point(19, -10), new Point(19, 3));
			Assert.Single(viewer.SelectedStrokes);
			Assert.Same(viewer.InkPath.Paths[0], viewer.StrokeToStrokePath(viewer.SelectedStrokes[0]));
			// The line at y = 20 is 20 and 18 pixels from the two strokes, both beyond 5.
			MainForm.SelectByLine(viewer, 10, g, new Point(0, 20), new Point(100, 20));
			Assert.Empty(viewer.SelectedStrokes);
			MainForm.SelectByLine(viewer, 10, g, new Point(19, -10), new Point(19, 50));
			Assert.Equal(2, viewer.SelectedStrokes.Length);
		}
	}
}
