/*
 * Checks the animation model without a window. A stroke added to an InkPath becomes a path shown
 * from its time on; a stroke with a parent becomes a key, interpolated against its neighbours; a
 * key added at an existing time replaces that key. The tests also check that time events step
 * across keys and path ends, that strokes are resampled evenly along their length, and that the
 * text file and BinaryFormatter both give back the same drawing. MakeStroke and Line build strokes
 * in ink units and are shared with ViewerTests.
 */
namespace TorvoZo
{
	using System.Drawing;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using Microsoft.Ink;
	using Xunit;

	public class ModelTests
	{
		/// <summary>
		/// Goes through a throwaway Ink because Stroke's constructor is internal to the ink
		/// library.
		/// </summary>
		internal static Stroke MakeStroke(Color colour, float width, params Point[] pts)
		{
			Stroke st = new Ink().CreateStroke(pts);
			st.DrawingAttributes.Color = colour;
			st.DrawingAttributes.Width = width;
			return st;
		}

		internal static Stroke Line(int y)
		{
			// Three points 500 apart, so the middle point also shows the interpolation.
			return MakeStroke(Color.Black, 53, new Point(0, y), new Point(500, y), new Point(1000, y));
		}

		[Fact]
		public void AStrokeWithoutParentShowsFromItsTimeOn()
		{
			InkPathViewer viewer = new InkPathViewer(new InkPath());
			viewer.AddStroke(Line(0), 10, null);
			Assert.Equal(1, viewer.InkAtTime(10).Strokes.Count);
			Assert.Equal(1, viewer.InkAtTime(20).Strokes.Count);
			Assert.Equal(0, viewer.InkAtTime(5).Strokes.Count);
		}

		[Fact]
		public void AStrokeWithAParentBecomesAKeyAndIsInterpolated()
		{
			InkPathViewer viewer = new InkPathViewer(new InkPath());
			viewer.AddStroke(Line(0), 10, null);
			viewer.AddStroke(Line(1000), 20, viewer.InkAtTime(10).Strokes[0]);
			Assert.Single(viewer.InkPath.Paths);
			Strokes at15 = viewer.InkAtTime(15).Strokes;
			Assert.Equal(1, at15.Count);
			// Halfway between y = 0 at time 10 and y = 1000 at time 20, so every point is at y =
			// 500.
			Assert.Equal(new Point[] {new Point(0, 500), new Point(500, 500), new Point(1000, 500)}, at15[0].GetPoints());
		}

		[Fact]
		public void AddingAtAKeysTimeReplacesThatKey()
		{
			StrokePath sp = new InkPath().AddStroke(Line(0), 10, null);
			sp.AddStroke(Line(300), 10);
			Assert.Single(sp.StrokesIT);
			Assert.Equal(300, sp.StrokesIT[0].Points[0].Y);
		}

		[Fact]
		public void TimeEventsStepBetweenKeysAndTheEnd()
		{
			InkPath ink = new InkPath();
			StrokePath sp = ink.AddStroke(Line(0), 10, null);
			ink.AddStroke(Line(100), 20, sp);
			sp.DoesEnd = true;
			sp.EndTime = 30;
			float t = 0;
			Assert.True(ink.NextTimeEvent(10, ref t));
			Assert.Equal(20, t);
			// From 20 the next event is the path's end at 30; after 30 none is left.
			Assert.True(ink.NextTimeEvent(20, ref t));
			Assert.Equal(30, t);
			Assert.False(ink.NextTimeEvent(30, ref t));
			Assert.True(ink.PrevTimeEvent(35, ref t));
			Assert.Equal(30, t);
			// PrevTimeEvent looks strictly earlier: from 30 it gives 20, not 30.
			Assert.True(ink.PrevTimeEvent(30, ref t));
			Assert.Equal(20, t);
			Assert.False(ink.PrevTimeEvent(10, ref t));
		}

		[Fact]
		public void LengthwiseResampleSpacesPointsEvenlyIntoTheLastSegment()
		{
			StrokeIT sit = new StrokeIT();
			sit.FromStroke(MakeStroke(Color.Black, 53, new Point(0, 0), new Point(2, 0), new Point(10, 0)));
			// The points 0, 2 and 10 give a length of 10, and three even points give 0, 5 and 10.
			// The middle point falls inside the last segment, from 2 to 10.
			Assert.Equal(new Point[] {new Point(0, 0), new Point(5, 0), new Point(10, 0)}, sit.Points);
		}

		private static InkPath Drawing()
		{
			InkPath ink = new InkPath();
			// The drawing covers a fractional time and width, pressure on one key, an ended path
			// and a second path, so both formats must carry each of these.
			StrokePath sp = ink.AddStroke(MakeStroke(Color.Red, 40, new Point(1, 2), new Point(30, 40)), 10, null);
			ink.AddStroke(MakeStroke(Color.Blue, 80.5f, new Point(5, 6), new Point(70, 80)), 20.5f, sp);
			sp.StrokesIT[1].Pressure = new int[] {100, 200};
			sp.DoesEnd = true;
			sp.EndTime = 42;
			ink.AddStroke(Line(7), 0, null);
			return ink;
		}

		private static void AssertSameDrawing(InkPath a, InkPath b)
		{
			Assert.Equal(a.Paths.Length, b.Paths.Length);
			for (int p = 0; p != a.Paths.Length; p++)
			{
				Assert.Equal(a.Paths[p].DoesEnd, b.Paths[p].DoesEnd);
				Assert.Equal(a.Paths[p].EndTime, b.Paths[p].EndTime);
				Assert.Equal(a.Paths[p].StrokesIT.Length, b.Paths[p].StrokesIT.Length);
				for (int i = 0; i != a.Paths[p].StrokesIT.Length; i++)
				{
					StrokeIT x = a.Paths[p].StrokesIT[i];
					StrokeIT y = b.Paths[p].StrokesIT[i];
					Assert.Equal(x.StartTime, y.StartTime);
					Assert.Equal(x.Colour.ToArgb(), y.Colour.ToArgb());
					Assert.Equal(x.Width, y.Width);
					Assert.Equal(x.Points, y.Points);
					Assert.Equal(x.Pressure, y.Pressure);
					// Each loaded key must point back to its own loaded path.
					Assert.Same(b.Paths[p], y.Path);
				}
			}
		}

		[Fact]
		public void ATextFileGivesBackTheDrawing()
		{
			InkPath ink = Drawing();
			string file = Path.GetTempFileName();
			ink.SaveToFile(file);
			InkPath loaded = new InkPath();
			loaded.LoadFromFile(file);
			AssertSameDrawing(ink, loaded);
			// A truncated file fails to load and leaves the file closed.
			File.WriteAllText(file, "1\nTrue\n");
			Assert.ThrowsAny<System.Exception>(() => loaded.LoadFromFile(file));
			// Opening with FileShare.None succeeds only if the failed load closed the file.
			new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			File.Delete(file);
		}

		[Fact]
		public void BinaryFormatterGivesBackTheDrawing()
		{
			InkPath ink = Drawing();
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, ink);
			ms.Position = 0;
			AssertSameDrawing(ink, (InkPath)new BinaryFormatter().Deserialize(ms));
		}
	}
}
