/*
 * The main window. The drawing fills the client area and is shown at the time chosen on the
 * track bar; the mouse draws, selects and moves strokes, and the menus join the editing, the
 * clipboard, the files and the playing of the animation to InkPathViewer and the model.
 */
namespace TorvoZo
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Windows.Forms;
	using Microsoft.Ink;

	/// <summary>
	/// Keeps the state of one mouse gesture in dragFrom, dragTo, lassoing, moving and drawn.
	/// OnMouseDown picks the mode from the button and Shift, OnMouseMove and OnPaint act on that
	/// mode, and OnMouseUp commits the gesture and resets all of it.
	/// </summary>
	internal class MainForm : Form
	{
		// How near, in pixels, a point of a stroke must lie to the lasso line to select the stroke.
		private const int LassoReach = 5;
		/// <summary>
		/// Shared by the open and save dialogs. IsBinary picks the format from the chosen file
		/// name's extension, not from the filter entry that was selected.
		/// </summary>
		private const string FileFilter = "Text ink paths (*.txt)|*.txt|Binary ink paths (*.bin)|*.bin";
		/// <summary>
		/// Holds the drawing and the selection; edits and paints go through it or through the
		/// InkPath and StrokePaths it hands out.
		/// </summary>
		private InkPathViewer viewer;
		/// <summary>
		/// Used here only to convert between pixels and ink space at a Graphics' DPI.
		/// </summary>
		private Renderer renderer;
		/// <summary>
		/// Its integer value, 0 to 100, is the current time as read through Time.
		/// </summary>
		private TrackBar timeBar;
		/// <summary>
		/// Width of new strokes in ink units; the default 53 is about 2 pixels at 96 DPI (53 * 96 /
		/// 2540 ≈ 2.0).
		/// </summary>
		private NumericUpDown penWidth;
		private NumericUpDown quality;
		/// <summary>
		/// Kept in a field so EditPopup can enable or disable it.
		/// </summary>
		private MenuItem pasteItem;
		/// <summary>
		/// While enabled, it steps timeBar once per tick and makes OnPaint use QuickRender.
		/// </summary>
		private Timer playTimer;
		private Color penColour;
		// The pixels of the stroke being drawn, or null.
		private ArrayList drawn;
		/// <summary>
		/// Where the current gesture began, in pixels.
		/// </summary>
		private Point dragFrom;
		/// <summary>
		/// The last mouse position seen, in pixels: moving measures each step from it, and the
		/// lasso preview uses it as the line's far end.
		/// </summary>
		private Point dragTo;
		private bool lassoing;
		private bool moving;

		/// <summary>
		/// Order matters here: viewer must exist before quality reads QuickRenderQuality, and
		/// pasteItem must exist before EditPopup runs at the end.
		/// </summary>
		public MainForm()
		{
			viewer = new InkPathViewer(new InkPath());
			renderer = new Renderer();
			penColour = Color.Black;
			Text = "TorvoZo";
			ClientSize = new Size(800, 600);
			BackColor = Color.White;
			// Each mouse move during a gesture invalidates the whole form, so double buffering
			// keeps the repaint from flickering.
			DoubleBuffered = true;
			ResizeRedraw = true;

			timeBar = new TrackBar();
			timeBar.Minimum = 0;
			timeBar.Maximum = 100;
			timeBar.TickFrequency = 5;
			timeBar.Dock = DockStyle.Fill;
			// Any change of the bar, whether by hand, from the key menus or from the play timer,
			// repaints at the new time.
			timeBar.ValueChanged += new EventHandler(Repaint);
			penWidth = NewNumber(1, 2000, 53);
			quality = NewNumber(2, 1000, viewer.QuickRenderQuality);
			quality.ValueChanged += new EventHandler(QualityChanged);
			Panel bottom = new Panel();
			bottom.Dock = DockStyle.Bottom;
			bottom.Height = 45;
			bottom.BackColor = SystemColors.Control;
			bottom.Controls.Add(timeBar);
			bottom.Controls.Add(NewLabel("Width"));
			bottom.Controls.Add(penWidth);
			bottom.Controls.Add(NewLabel("Quality"));
			bottom.Controls.Add(quality);
			Controls.Add(bottom);

			playTimer = new Timer();
			playTimer.Interval = 100;
			playTimer.Tick += new EventHandler(PlayTick);

			pasteItem = new MenuItem("&Paste", new EventHandler(PasteClick), Shortcut.CtrlV);
			MenuItem edit = new MenuItem("&Edit", new MenuItem[] {
				new MenuItem("&Copy", new EventHandler(CopyClick), Shortcut.CtrlC),
				pasteItem,
				new MenuItem("Delete &path", new EventHandler(DeletePathClick), Shortcut.Del),
				new MenuItem("&Key here", new EventHandler(KeyHereClick), Shortcut.CtrlK),
				new MenuItem("Delete k&ey", new EventHandler(DeleteKeyClick), Shortcut.ShiftDel),
				new MenuItem("E&nd path here", new EventHandler(EndPathClick), Shortcut.CtrlE),
				new MenuItem("Ne&xt stroke", new EventHandler(NextStrokeClick), Shortcut.F3),
				new MenuItem("Pen c&olour...", new EventHandler(PenColourClick), Shortcut.CtrlShiftC)});
			// Paste is re-checked each time the menu opens, since the clipboard can change while
			// the form runs.
			edit.Popup += new EventHandler(EditPopup);
			Menu = new MainMenu(new MenuItem[] {
				new MenuItem("&File", new MenuItem[] {
					new MenuItem("&New", new EventHandler(NewClick), Shortcut.CtrlN),
					new MenuItem("&Open...", new EventHandler(OpenClick), Shortcut.CtrlO),
					new MenuItem("&Save...", new EventHandler(SaveClick), Shortcut.CtrlS)}),
				edit,
				new MenuItem("&Time", new MenuItem[] {
					new MenuItem("&Previous key", new EventHandler(PrevKeyClick), Shortcut.F7),
					new MenuItem("&Next key", new EventHandler(NextKeyClick), Shortcut.F8),
					new MenuItem("Play / &Stop", new EventHandler(PlayClick), Shortcut.F5)})});
			// Sets Paste's state before the Edit menu is first opened, because its shortcut can be
			// used before then.
			EditPopup(null, null);
		}

		private static NumericUpDown NewNumber(int min, int max, int value)
		{
			NumericUpDown n = new NumericUpDown();
			n.Minimum = min;
			n.Maximum = max;
			n.Value = value;
			n.Width = 60;
			n.Dock = DockStyle.Right;
			return n;
		}

		private static Label NewLabel(string text)
		{
			Label l = new Label();
			l.Text = text;
			l.AutoSize = true;
			l.Dock = DockStyle.Right;
			l.TextAlign = ContentAlignment.MiddleRight;
			return l;
		}

		/// <summary>
		/// The bar's integer value serves as the model's float time, so times between whole numbers
		/// are never shown here.
		/// </summary>
		private float Time
		{
			get
			{
				return timeBar.Value;
			}
		}

		/// <summary>
		/// Chooses one of three renderings: QuickRender while playing, a lasso preview during a
		/// right drag, and the full Render otherwise. The raw stroke being drawn is then painted on
		/// top, in pixels.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if (playTimer.Enabled)
				viewer.QuickRender(g, Time);
			else if (lassoing)
			{
				// The lasso ends are converted into ink units on copies, so dragFrom and dragTo
				// keep their pixel values.
				Point from = dragFrom;
				Point to = dragTo;
				renderer.PixelToInkSpace(g, ref from);
				renderer.PixelToInkSpace(g, ref to);
				// The result is dropped; the call makes the viewer's current ink that of this
				// time, as the tests rely on viewer.Ink after InkAtTime.
				viewer.InkAtTime(Time);
				viewer.LassoQuickRender(g, from, to);
			}
			else
				viewer.Render(g, Time);
			// DrawLines needs at least two points, so a bare click shows nothing.
			if (drawn != null && drawn.Count > 1)
			{
				Pen p = new Pen(penColour);
				g.DrawLines(p, (Point[])drawn.ToArray(typeof(Point)));
				p.Dispose();
			}
		}

		/// <summary>
		/// A right drag lassos, a Shift+left drag moves keys of the selected paths, and a plain
		/// left drag draws. Other buttons only record the position.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Both ends start at the press, so the first move's delta is measured from here.
			dragFrom = e.Location;
			dragTo = e.Location;
			if (e.Button == MouseButtons.Right)
				lassoing = true;
			else if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Shift) != 0)
				moving = true;
			else if (e.Button == MouseButtons.Left)
			{
				drawn = new ArrayList();
				drawn.Add(e.Location);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (moving)
			{
				// Each move shifts the keys by the distance since the last one, in ink units.
				Point delta = new Point(e.X - dragTo.X, e.Y - dragTo.Y);
				Graphics g = CreateGraphics();
				// The conversion is a pure scale, so a difference can be converted directly; a
				// 1-pixel step at 96 DPI becomes 26 ink units (2540 / 96 ≈ 26.5, rounded).
				renderer.PixelToInkSpace(g, ref delta);
				g.Dispose();
				foreach (StrokePath sp in SelectedPaths())
				{
					// First makes a key at this time, so the move changes only this time and not
					// the neighbouring keys. Past an ended path's end no key is made, and
					// GetStrokeStartingAt then gives null.
					sp.CopyToThisTime(Time);
					StrokeIT key = sp.GetStrokeStartingAt(Time);
					if (key != null)
						key.Move(delta);
				}
			}
			else if (drawn != null)
				drawn.Add(e.Location);
			// Updated after the delta is taken, so the next move measures from here.
			dragTo = e.Location;
			// Plain hovering does not repaint.
			if (moving || lassoing || drawn != null)
				Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			Graphics g = CreateGraphics();
			if (lassoing)
				SelectByLine(viewer, Time, g, dragFrom, e.Location);
			else if (drawn != null && drawn.Count > 1)
			{
				Point[] pts = (Point[])drawn.ToArray(typeof(Point));
				// The drawn pixels become ink space before the stroke is made.
				for (int i = 0; i != pts.Length; i++)
					renderer.PixelToInkSpace(g, ref pts[i]);
				// A fresh Ink supplies the Stroke object, which the viewer then receives through
				// AddStroke.
				Stroke st = new Ink().CreateStroke(pts);
				st.DrawingAttributes.Color = penColour;
				st.DrawingAttributes.Width = (float)penWidth.Value;
				// With exactly one stroke selected, the new stroke becomes a key of its path.
				Stroke[] sel = viewer.SelectedStrokes;
				viewer.AddStroke(st, Time, sel.Length == 1 ? sel[0] : null);
			}
			g.Dispose();
			// Every mode is reset whatever the gesture was; the Invalidate then removes the lasso
			// preview and the raw line.
			lassoing = false;
			moving = false;
			drawn = null;
			Invalidate();
		}

		/// <summary>
		/// Selects the strokes shown at time that have a point within LassoReach pixels of the
		/// line from one pixel to another; a line that touches none leaves nothing selected.
		/// </summary>
		internal static void SelectByLine(InkPathViewer viewer, float time, Graphics g, Point from, Point to)
		{
			// A local Renderer is used because the method is static; only its pixel conversion is
			// needed.
			Renderer renderer = new Renderer();
			Ink ink = viewer.InkAtTime(time);
			viewer.ClearSelected();
			// The line's direction in pixels; the strokes are compared in pixels at g's DPI.
			float dx = to.X - from.X;
			float dy = to.Y - from.Y;
			foreach (Stroke st in ink.Strokes)
			{
				Point[] pts = st.GetPoints();
				for (int i = 0; i != pts.Length; i++)
				{
					Point p = pts[i];
					renderer.InkSpaceToPixel(g, ref p);
					// The nearest point of the line, as a fraction of the way from one end to the other.
					float t = (dx == 0 && dy == 0) ? 0 : ((p.X - from.X) * dx + (p.Y - from.Y) * dy) / (dx * dx + dy * dy);
					// Clamping measures to the segment and not to the infinite line. In the tests,
					// the line (19,-10)–(19,3) gives the point (19,38) t = 48 * 13 / 169 ≈ 3.7,
					// clamped to 1, which is 35 pixels from (19,3).
					t = Math.Max(0, Math.Min(1, t));
					// For the point (19,0), t = 130 / 169 ≈ 0.77, the nearest line point is (19,0)
					// and the distance is 0, so that stroke is selected. If both ends coincide, t
					// is 0 and the distance is measured to that one pixel.
					if (InkInterp.Dist(p, new Point((int)(from.X + t * dx), (int)(from.Y + t * dy))) <= LassoReach)
					{
						viewer.AddStrokeToSelected(st);
						// One near point is enough, so each stroke is added at most once.
						break;
					}
				}
			}
		}

		private StrokePath[] SelectedPaths()
		{
			// Starts empty rather than null, so callers' loops simply do nothing when no path is
			// selected.
			StrokePath[] ans = new StrokePath[0];
			foreach (Stroke st in viewer.SelectedStrokes)
			{
				StrokePath sp = viewer.StrokeToStrokePath(st);
				if (sp != null)
					ans = (StrokePath[])Mem.AddToArray(ans, sp);
			}
			return ans;
		}

		private void Repaint(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void QualityChanged(object sender, EventArgs e)
		{
			viewer.QuickRenderQuality = (int)quality.Value;
		}

		/// <summary>
		/// Only the model is cleared; the time bar keeps its value.
		/// </summary>
		private void NewClick(object sender, EventArgs e)
		{
			viewer.DeletePaths();
			Invalidate();
		}

		private void OpenClick(object sender, EventArgs e)
		{
			OpenFileDialog d = new OpenFileDialog();
			d.Filter = FileFilter;
			if (d.ShowDialog(this) != DialogResult.OK)
				return;
			// The file is read into a new InkPath, which replaces the viewer's only after either
			// reader succeeds.
			InkPath path;
			try
			{
				if (IsBinary(d.FileName))
				{
					FileStream fs = new FileStream(d.FileName, FileMode.Open);
					try
					{
						path = (InkPath)new BinaryFormatter().Deserialize(fs);
					}
					finally
					{
						// The finally block closes the stream even when Deserialize throws.
						fs.Close();
					}
				}
				else
				{
					path = new InkPath();
					path.LoadFromFile(d.FileName);
				}
			}
			catch (Exception ex)
			{
				// A file that cannot be read leaves the drawing as it was.
				MessageBox.Show(this, ex.Message, "Open");
				return;
			}
			viewer.InkPath = path;
			Invalidate();
		}

		private void SaveClick(object sender, EventArgs e)
		{
			SaveFileDialog d = new SaveFileDialog();
			d.Filter = FileFilter;
			if (d.ShowDialog(this) != DialogResult.OK)
				return;
			if (IsBinary(d.FileName))
			{
				// FileMode.Create overwrites an existing file.
				FileStream fs = new FileStream(d.FileName, FileMode.Create);
				new BinaryFormatter().Serialize(fs, viewer.InkPath);
				fs.Close();
			}
			else
				viewer.InkPath.SaveToFile(d.FileName);
		}

		// A .bin file goes through BinaryFormatter; any other is a text file.
		private static bool IsBinary(string filename)
		{
			// The comparison ignores case, so "A.BIN" is binary; a name with no extension is read
			// as text.
			return Path.GetExtension(filename).ToLower() == ".bin";
		}

		private void EditPopup(object sender, EventArgs e)
		{
			pasteItem.Enabled = viewer.CanPaste;
		}

		private void CopyClick(object sender, EventArgs e)
		{
			// The tests show that with nothing selected every stroke shown is copied. Paste is
			// refreshed next because the clipboard now holds ink.
			viewer.CopyToClipboard(Time, InkClipboardFormats.Default);
			EditPopup(null, null);
		}

		private void PasteClick(object sender, EventArgs e)
		{
			// The tests show pasted strokes become new paths and end up selected.
			viewer.PasteFromClipboard(Time, true);
			Invalidate();
		}

		private void DeletePathClick(object sender, EventArgs e)
		{
			foreach (StrokePath sp in SelectedPaths())
				viewer.InkPath.DeletePath(sp);
			Invalidate();
		}

		/// <summary>
		/// Makes a key at the current time in each selected path, but none past an ended path's
		/// end.
		/// </summary>
		private void KeyHereClick(object sender, EventArgs e)
		{
			foreach (StrokePath sp in SelectedPaths())
				sp.CopyToThisTime(Time);
			Invalidate();
		}

		private void DeleteKeyClick(object sender, EventArgs e)
		{
			foreach (StrokePath sp in SelectedPaths())
			{
				// Only a key starting exactly at this time is deleted; the path's shape then
				// returns to interpolation between its other keys.
				StrokeIT key = sp.GetStrokeStartingAt(Time);
				if (key != null)
					sp.DeleteStrokeIT(key);
			}
			Invalidate();
		}

		private void EndPathClick(object sender, EventArgs e)
		{
			foreach (StrokePath sp in SelectedPaths())
			{
				sp.DoesEnd = true;
				// The path is still shown at EndTime and not after it, as the tests check at 20
				// and 21.
				sp.EndTime = Time;
			}
			Invalidate();
		}

		private void NextStrokeClick(object sender, EventArgs e)
		{
			// Rebuilds the shown ink first, so the selected strokes are those of this time. Only
			// the first selected stroke is used, and the selection is replaced by its next.
			viewer.InkAtTime(Time);
			if (viewer.SelectedStrokes.Length == 0)
				return;
			Stroke next = viewer.NextStrokeAtTime(viewer.SelectedStrokes[0], Time);
			if (next == null)
				return;
			viewer.ClearSelected();
			viewer.AddStrokeToSelected(next);
			Invalidate();
		}

		private void PenColourClick(object sender, EventArgs e)
		{
			ColorDialog d = new ColorDialog();
			d.Color = penColour;
			if (d.ShowDialog(this) == DialogResult.OK)
				penColour = d.Color;
		}

		/// <summary>
		/// t is cut to a whole number because the bar holds integers; a key at 20.5 lands on 20.
		/// Setting Value repaints through ValueChanged.
		/// </summary>
		private void PrevKeyClick(object sender, EventArgs e)
		{
			float t = 0;
			if (viewer.InkPath.PrevTimeEvent(Time, ref t))
				timeBar.Value = (int)t;
		}

		private void NextKeyClick(object sender, EventArgs e)
		{
			float t = 0;
			if (viewer.InkPath.NextTimeEvent(Time, ref t))
				timeBar.Value = (int)t;
		}

		private void PlayClick(object sender, EventArgs e)
		{
			// Starting at the end rewinds to the start.
			if (!playTimer.Enabled && timeBar.Value == timeBar.Maximum)
				timeBar.Value = timeBar.Minimum;
			playTimer.Enabled = !playTimer.Enabled;
			Invalidate();
		}

		/// <summary>
		/// Each tick advances one step of the bar, so about 10 seconds take the bar from 0 to 100.
		/// At the end the timer stops, and the Invalidate then redraws with the full Render.
		/// </summary>
		private void PlayTick(object sender, EventArgs e)
		{
			if (timeBar.Value < timeBar.Maximum)
				timeBar.Value++;
			else
				playTimer.Enabled = false;
			Invalidate();
		}
	}
}
