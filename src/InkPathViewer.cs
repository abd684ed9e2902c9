/*
 * Keeps an editable Ink that is rebuilt from the animated InkPath whenever a time is chosen, and
 * links each rebuilt Stroke to the StrokePath it came from. Selection is held as Stroke objects,
 * so every rebuild first turns the selection into paths and then back into the new strokes.
 * Clipboard, stepping and rendering all call InkAtTime first so that they work on strokes for the
 * requested time.
 */
namespace TorvoZo
{
	using System.Drawing;
	using System.Windows.Forms;
	using Microsoft.Ink;

	internal class InkPathViewer
	{		
		private Ink renderInk;
		private int renderQuality;
		private Ink CurInk;
		/// <summary>
		/// Pairs each Stroke in CurInk with its source path; it stays null until the first
		/// InkAtTime, so both lookup methods return null before then.
		/// </summary>
		private StrokeMapping[] strokeMapping;
		private InkPath inkPath;
		private Stroke[] selectedStrokes;
		
		public Stroke[] SelectedStrokes
		{
			get{
				return selectedStrokes;
			}
		}
		public Strokes Selected
		{
			get{
				// The returned collection belongs to CurInk, which owns the selected strokes.
				Strokes s = CurInk.CreateStrokes();				
				for (int a = 0; a!=selectedStrokes.Length; a++)
				{
					s.Add(selectedStrokes[a]);
				}
				return s;
			}
			set{
				ClearSelected ();
				for (int a = 0; a!=value.Count; a++)
				{
					AddStrokeToSelected (value[a]);
				}
			}
		}
		public bool CanPaste
		{
			get{
				return CurInk.CanPaste ();
			}
		}
		public void PasteFromClipboard (float attime, bool autoselect)
		{
			if (!CanPaste)
				return;
			Ink ci = InkAtTime(attime);
			int oldCount = 0;
			if (autoselect)
				oldCount = Ink.Strokes.Count;
			Strokes ss = ci.ClipboardPaste();
			for (int a = 0; a!=ss.Count; a++)
			{
				// Each pasted stroke becomes a new path at attime with no parent.
				AddStroke (ss[a], attime, null);
			}
			// Rebuilding here turns the newly added paths into strokes in CurInk.
			InkAtTime (attime);
			if (autoselect)
			{
				ClearSelected ();
				for (int a = 0; a< Ink.Strokes.Count; a++)
				{
					// Only strokes at or after the earlier count are selected, so this picks out
					// the pasted strokes only when the rebuild lists them last.
					if (a>=oldCount)
						AddStrokeToSelected (Ink.Strokes[a]);
				}
			}
		}
		public void CopyToClipboard (float attime, InkClipboardFormats formats)
		{
			Ink ci = InkAtTime(attime);
			// An empty selection copies every stroke at that time.
			if (selectedStrokes.Length==0)
			{
				ci.ClipboardCopy(ci.Strokes,formats, InkClipboardModes.Default);
				return;
			}
			Strokes ss = ci.CreateStrokes();
			for (int a = 0; a!=selectedStrokes.Length; a++)
			{
				ss.Add (selectedStrokes[a]);
			}
			ci.ClipboardCopy(ss,formats, InkClipboardModes.Default);
			InkAtTime(attime);
		}

		public void ClearSelected ()
		{
			selectedStrokes = new Stroke[0];
		}
		public void AddStrokeToSelected (Stroke st)
		{
			if (st==null)
				return;
			// A null stroke is skipped, which lets InkAtTime drop selected strokes whose paths no
			// longer map to a stroke.
			selectedStrokes = (Stroke[])Mem.AddToArray (selectedStrokes, st);
		}

		public int QuickRenderQuality
		{
			get{
				return renderQuality;
			}
			set{
				renderQuality=value;
			}
		}
		public bool IsSelected (Stroke st)
		{
			for (int a = 0; a!=selectedStrokes.Length; a++)
			{
				// Strokes are matched by Id rather than by reference.
				if (selectedStrokes[a].Id == st.Id)
					return true;
			}
			return false;
		}
		public StrokePath StrokeToStrokePath (Stroke st)
		{
			if ((strokeMapping ==null) || (st==null))
				return null;
			for (int a = 0; a!=strokeMapping.Length; a++)
			{
				StrokeMapping sm = strokeMapping[a];
				if (sm.Stroke.Id == st.Id)
				{
					return sm.StrokePath;
				}
			}
			return null;
		}
		public Stroke  StrokePathToStroke (StrokePath path)
		{
			if ((strokeMapping ==null) || (path==null))
				return null;
			for (int a = 0; a!=strokeMapping.Length; a++)
			{
				StrokeMapping sm = strokeMapping[a];
				// Paths are matched by reference.
				if (sm.StrokePath == path)
				{
					return sm.Stroke;
				}
			}
			return null;
		}

		public Ink InkAtTime (float time)
		{
			// rematch selected strokes
			StrokePath[] selectedPaths = new StrokePath[SelectedStrokes.Length];
			for (int a= 0; a!=SelectedStrokes.Length; a++)
			{
				selectedPaths[a] = StrokeToStrokePath (SelectedStrokes[a]);
			}
			strokeMapping = inkPath.GetInkAtTime(CurInk, time);
			ClearSelected ();
			for (int a = 0; a!=selectedPaths.Length; a++)
			{
				Stroke st = StrokePathToStroke(selectedPaths[a]);
				AddStrokeToSelected (st);
			}
			return CurInk;
		}
		public Ink Ink
		{
			get{
				return CurInk;
			}
		}
		public InkPath InkPath
		{
			get{
				return inkPath;
			}
			set{
				inkPath = value;
			}
		}
		/*
		 * 
		 * stroke: the stroke to add
		 * time: the time to add the stroke at
		 * selected: the stroke's new parent, or null
		 * 
		 */
		public void AddStroke (Stroke st, float time, Stroke selected)
		{
			StrokePath sp = StrokeToStrokePath(selected);
			inkPath.AddStroke (st, time, sp);
		}
		public void DeletePaths ()
		{
			inkPath.DeletePaths ();
			selectedStrokes = new Stroke[0];
			strokeMapping = new StrokeMapping[0];
		}
		/*
		 * 
		 * Finds the stroke at or previous to time, then returns the next stroke after prev
		 * 
		 */
		public Stroke NextStrokeAtTime (Stroke prev, float time)
		{
			StrokePath sp = StrokeToStrokePath(prev);
			if (sp == null)
				return null;
			// The start time of prev's stroke at or before time is the key for finding a sibling.
			StrokeIT s = sp.GetAtOrPrevStroke (time);
			float start = s.StartTime;			
			bool had = false;
			// The loop runs over twice the stroke count to walk the strokes as a ring: it first
			// finds prev, then checks the strokes after it and wraps around. With three strokes
			// and prev at index 2, it checks indexes 0 and 1, then stops at index 2 and returns
			// null.
			for (int a = 0; a!=CurInk.Strokes.Count*2; a++)
			{
				int b = a%CurInk.Strokes.Count;
				if (!had)
				{
					if (CurInk.Strokes[b].Id == prev.Id)
					{
						had = true;
					}
				}
				else
				{
					if (CurInk.Strokes[b].Id == prev.Id)				
						return null;
					sp = StrokeToStrokePath (CurInk.Strokes[b]);

					if (sp!=null)
					{
						// The first later stroke whose path has a stroke starting at exactly the
						// same time is returned.
						s = sp.GetStrokeStartingAt (start);
						if (s!=null)
						{
							return StrokePathToStroke (sp);
						}
					}
				}
			}
			return null;
		}

		public void LassoQuickRender (Graphics g, Point from, Point to)
		{
			Renderer r = new Renderer ();			
			foreach (Stroke s in CurInk.Strokes)
			{
				if (IsSelected (s))
				{
					DrawingAttributes da = s.DrawingAttributes;
					// The clone keeps the original attributes, because the highlight settings
					// below are written onto the stroke's own attributes.
					DrawingAttributes n = da.Clone ();
					da.Width *= 2;
					// The highlight width is doubled with a floor of 100 ink units: a width of 30
					// gives 100, and a width of 80 gives 160.
					if (da.Width < 100) da.Width = 100;
					da.Color = Color.Yellow;
					da.FitToCurve = true;
					da.IgnorePressure = true;
					da.AntiAliased = true;

					r.Draw (g, s);
					s.DrawingAttributes = n;			
					if (selectedStrokes.Length==1)
					{
						Point v = s.GetPoint (0);
						r.InkSpaceToPixel (g, ref v);					
						g.FillEllipse (Brushes.Red, v.X-5, v.Y-5, 10,10);
					}
				}
			}
			// All strokes are drawn over the yellow copies, so the selection shows as a halo.
			// These attribute changes stay on the strokes.
			foreach (Stroke s in Ink.Strokes)
			{
				s.DrawingAttributes.IgnorePressure = true;
				s.DrawingAttributes.AntiAliased = true;
				s.DrawingAttributes.FitToCurve = true;
				r.Draw (g, s);
			}
			// A point of (-1,-1) means there is no lasso line; from and to are in ink space.
			if (from.X != -1 && from.Y != -1)
			{
				r.InkSpaceToPixel (g, ref from);
				r.InkSpaceToPixel (g, ref to);
				Pen p = new Pen (Color.Red,2);
				p.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
				g.DrawLine (p, from, to);
				p.Dispose ();
			}
		}

		public void Render(Graphics g, float time)
		{
			InkAtTime(time);
			LassoQuickRender (g, new Point(-1,-1), new Point(-1,-1));
		}
		public void QuickRender(Graphics g, float time) 
		{
			// renderQuality is passed to the sampler that each path fills for the given time.
			StrokeIT q = new StrokeIT (renderQuality,true);
			Stroke newStroke = null;
			DrawingAttributes attrs = null;
			Renderer r = new Renderer ();

			for (int a=0;a!=inkPath.Paths.Length; a++)
			{
				if (inkPath.Paths[a].QuickStrokeAtTime (q, time))
				{
					// One scratch stroke is created on the first hit and reused for every later
					// path.
					if (newStroke == null)
					{
						newStroke = renderInk.CreateStroke(q.Points);
						attrs = newStroke.DrawingAttributes;
						attrs.IgnorePressure = true;
						attrs.FitToCurve = true;
						attrs.AntiAliased = true;
					}
					newStroke.SetPoints(q.Points);
					attrs.Width = q.Width;
					attrs.Color = q.Colour;
					// The attributes are assigned again so that each path's width and colour apply
					// before drawing.
					newStroke.DrawingAttributes = attrs;
					r.Draw(g, newStroke); 
				}
			}
			// Removing the scratch stroke stops renderInk from growing across calls.
			renderInk.DeleteStrokes();
		}

		public InkPathViewer (InkPath path)
		{
			CurInk = new Ink();
			renderInk = new Ink();
			selectedStrokes = new Stroke[0];
			strokeMapping = null;
			inkPath = path;
			// The default quick-render quality is 60.
			renderQuality = 60;
		}
	}
}
