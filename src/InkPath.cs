/*
 * Holds an animation as an array of stroke paths, each a timeline of keyframe strokes, and builds
 * Ink for a given time by asking every path for its stroke at that time. Edits replace the array
 * through the Mem helpers instead of resizing it. The nearest earlier or later keyframe across the
 * animation is found by combining the answer from each path. Two persistence forms write the same
 * fields in the same order: a text stream with one value per line, and ISerializable entries with
 * indexed keys. Loading rebuilds each keyframe with a link back to its owning path.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using Microsoft.Ink;

namespace TorvoZo
{
	/// <summary>
	/// <para>The root of the actual animated path. A collection of StrokePath objects.</para>
	/// <para>Serialization: InkPath is Serializable and serializes down the whole
	/// stroke-tree itself.</para>
	/// </summary>
	[Serializable()]
	internal class InkPath : ISerializable
	{
		/// <summary>
		/// Replaced as a whole by edits and loads; it starts as an empty array, not null.
		/// </summary>
		private StrokePath[] paths;

		public StrokePath[] Paths {get {return this.paths;}}

		/// <summary>
		/// Keeps the latest of the per-path answers; for example, paths reporting 2 and 5 give 5.
		/// ans is left unchanged when no path has an earlier event.
		/// </summary>
		public bool PrevTimeEvent(float from, ref float ans)
		{
			float candidate = 0;
			bool decided;
			decided = false;
			float pathTime = 0;
			foreach (StrokePath sp in Paths)
			{
				if (sp.PrevTimeEvent(from, ref pathTime))
				{
					if (!decided)
					{
						candidate = pathTime;
						decided = true;
					}
					else
					{
						if (pathTime > candidate)
							candidate = pathTime;
					}
				}
			}
			if (!decided) return false;
			ans = candidate;
			return true;
		}

		/// <summary>
		/// Works like PrevTimeEvent but keeps the earliest later event across paths.
		/// </summary>
		public bool NextTimeEvent(float from, ref float ans)
		{
			float candidate = 0;
			bool decided;
			decided = false;
			float pathTime = 0;
			foreach (StrokePath sp in Paths)
			{
				if (sp.NextTimeEvent(from, ref pathTime))
				{
					if (!decided)
					{
						candidate = pathTime;
						decided = true;
					}
					else
					{
						if (pathTime < candidate)
							candidate = pathTime;
					}
				}
			}
			if (!decided) return false;
			ans = candidate;
			return true;
		}

		public void DeletePaths()
		{
			paths = new StrokePath[0];
		}

		/// <summary>
		/// Paths are matched by reference; a path that is not in the array leaves it unchanged.
		/// </summary>
		public void DeletePath(StrokePath path)
		{
			paths = (StrokePath[])Mem.Remove(paths, path);
		}

		/// <summary>
		/// With a selected path, the stroke becomes a keyframe of that path at time, replacing any
		/// keyframe that starts exactly then. Otherwise a new path holding only this stroke is
		/// appended.
		/// </summary>
		public StrokePath AddStroke(Stroke st, float time, StrokePath selected)
		{	
			StrokePath sp;
			if (selected != null)
			{
				selected.AddStroke(st, time);
				return selected;
			}
			sp = new StrokePath();
			sp.AddStroke(st, time);
			paths = (StrokePath[])Mem.AddToArray(Paths, sp);
			return sp;
		}			

		public void SaveToStream(System.IO.StreamWriter s)
		{
			// write NumPaths
			// write each path
			//   DoesEnd, Endtime, NumStrokes
			//   each stroke message
			
			s.WriteLine("{0}", paths.Length);
			// LoadFromStream reads these lines back by position, so any change to the order or
			// number of fields here must be made there too.
			foreach (StrokePath sp in Paths)
			{
				s.WriteLine("{0}", sp.DoesEnd);
				s.WriteLine("{0}", sp.EndTime);
				s.WriteLine("{0}", sp.StrokesIT.Length);
				for (int i = 0; i != sp.StrokesIT.Length; i++)
				{
					StrokeIT st = sp.StrokesIT[i];
					s.WriteLine("{0}", st.Colour.ToArgb());
					s.WriteLine("{0}", st.Width);
					s.WriteLine("{0}", st.StartTime);
					s.WriteLine("{0}", st.Points.Length);
					for (int k = 0; k != st.Points.Length; k++)
					{
						s.WriteLine("{0}", st.Points[k].X);
						s.WriteLine("{0}", st.Points[k].Y);
					}
					// The pressure count and values follow only when this flag is True.
					s.WriteLine("{0}", (st.Pressure != null));
					if (st.Pressure != null)
					{
						s.WriteLine("{0}", st.Pressure.Length);
						for (int k = 0; k != st.Pressure.Length; k++)
						{
							s.WriteLine("{0}", st.Pressure[k]);
						}
					}
				}
			}
		}

		public virtual void GetObjectData(SerializationInfo s, StreamingContext c)
		{
			s.AddValue("NumPaths", paths.Length);
			string pre;
			
			for (int p = 0; p != Paths.Length; p++)
			{
				StrokePath sp = Paths[p];
				// Keys embed the path, stroke and point indices; for example, the X of point 3 of
				// stroke 0 in path 1 is stored as P1S0P3X.
				pre = "P" + p;
				s.AddValue(pre + "DoesEnd", sp.DoesEnd);
				s.AddValue(pre + "EndTime", sp.EndTime);
				s.AddValue(pre + "NumStrokes", sp.StrokesIT.Length);
				for (int i = 0; i != sp.StrokesIT.Length; i++)
				{
					StrokeIT st = sp.StrokesIT[i];
					pre = "P" + p + "S" + i;
					s.AddValue(pre + "Colour", st.Colour.ToArgb());
					s.AddValue(pre + "Width", st.Width);
					s.AddValue(pre + "StartTime", st.StartTime);
					s.AddValue(pre + "NumPoints", st.Points.Length);
					for (int k = 0; k != st.Points.Length; k++)
					{
						Point point = st.Points[k];
						s.AddValue(pre + "P" + k + "X", point.X);
						s.AddValue(pre + "P" + k + "Y", point.Y);
					}
					s.AddValue(pre + "HasPressure", st.Pressure != null);
					if (st.Pressure != null)
					{
						s.AddValue(pre + "NumPressures", st.Pressure.Length);
						for (int k = 0; k != st.Pressure.Length; k++)
						{
							s.AddValue(pre + "PR" + k, st.Pressure[k]);
						}
					}
				}
			}
		}

		public void SaveToFile(string filename)
		{
			System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create);
			// FileMode.Create overwrites an existing file. Closing the writer before the stream
			// flushes its buffered text.
			System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
			SaveToStream(sw);
			sw.Close();
			fs.Close();
		}

		public void LoadFromFile(string filename)
		{	
			System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open);
			System.IO.StreamReader sr = new System.IO.StreamReader(fs);
			// The finally block closes the reader and the file even when parsing throws.
			try
			{
				LoadFromStream(sr);
			}
			finally
			{
				sr.Close();
				fs.Close();
			}
		}

		public void LoadFromStream(System.IO.StreamReader s)
		{
			// Each count read before a group sizes its array, and the loops then consume exactly
			// that many lines.
			paths = new StrokePath[int.Parse(s.ReadLine())];
			
			for (int p = 0; p != Paths.Length; p++)
			{				
				Paths[p] = new StrokePath();
				StrokePath sp = Paths[p];
				sp.DoesEnd = bool.Parse(s.ReadLine());
				sp.EndTime = (float)double.Parse(s.ReadLine());
				sp.StrokesIT = new StrokeIT[int.Parse(s.ReadLine())];
				for (int i = 0; i != sp.StrokesIT.Length; i++)
				{
					sp.StrokesIT[i] = new StrokeIT();
					StrokeIT st = sp.StrokesIT[i];
					// The back-link is needed because StrokeIT.EndTime and IndexInPath look the
					// stroke up inside its owning path.
					st.Path = sp;
					st.Colour = System.Drawing.Color.FromArgb(int.Parse(s.ReadLine()));
					st.Width = (float)double.Parse(s.ReadLine());
					st.StartTime = (float)double.Parse(s.ReadLine());
					// Points are taken as stored, without the lengthwise resampling that
					// FromStroke applies.
					st.Points = new Point[int.Parse(s.ReadLine())];
					for (int k = 0; k != st.Points.Length; k++)
					{
						st.Points[k].X = int.Parse(s.ReadLine());
						st.Points[k].Y = int.Parse(s.ReadLine());
					}
					st.Pressure = null;
					if (bool.Parse(s.ReadLine()))
					{
						st.Pressure = new int[int.Parse(s.ReadLine())];
						for (int k = 0; k != st.Pressure.Length; k++)
						{
							st.Pressure[k] = int.Parse(s.ReadLine());
						}
					}
				}
			}
		}

		/// <summary>
		/// Called by the serialization runtime. It reads the keys that GetObjectData writes and
		/// rebuilds the back-links the same way LoadFromStream does.
		/// </summary>
		private InkPath (SerializationInfo s, StreamingContext c)
		{
			paths = new StrokePath[s.GetInt32("NumPaths")];
			string pre;
			
			for (int p = 0; p != Paths.Length; p++)
			{				
				Paths[p] = new StrokePath();
				StrokePath sp = Paths[p];
				pre = "P" + p;				
				sp.DoesEnd = s.GetBoolean(pre+"DoesEnd");
				sp.EndTime = (float)s.GetDouble(pre+"EndTime");
				sp.StrokesIT = new StrokeIT[s.GetInt32(pre+"NumStrokes")];
				for (int i = 0; i != sp.StrokesIT.Length; i++)
				{
					sp.StrokesIT[i] = new StrokeIT();
					StrokeIT st = sp.StrokesIT[i];
					st.Path = sp;
					pre = "P" + p + "S" + i;									
					st.Colour = Color.FromArgb(s.GetInt32(pre+ "Colour"));
					st.Width = (float)s.GetDouble(pre+"Width");
					st.StartTime = (float)s.GetDouble(pre+"StartTime");
					st.Points = new Point[s.GetInt32(pre+"NumPoints")];
					for (int k = 0; k != st.Points.Length; k++)
					{
						st.Points[k].X = s.GetInt32(pre+"P"+k+"X");
						st.Points[k].Y = s.GetInt32(pre+"P"+k+"Y");
					}
					st.Pressure = null;
					if (s.GetBoolean(pre+"HasPressure"))
					{
						st.Pressure = new int[s.GetInt32(pre+"NumPressures")];
						for (int k = 0; k != st.Pressure.Length; k++)
						{
							st.Pressure[k] = s.GetInt32(pre+"PR"+k);
						}
					}
				}
			}
		}

		public InkPath()
		{
			paths = new StrokePath[0];
		}
		/// <summary>
		/// The target Ink is cleared first, then each path visible at time adds one stroke. Paths
		/// with no stroke at that time are skipped, so the result can be shorter than Paths.
		/// </summary>
		public StrokeMapping[] GetInkAtTime(Ink to, float time)
		{
			Stroke st;
			StrokeMapping[] ans = new StrokeMapping[0];
			to.DeleteStrokes();
			foreach (StrokePath sp in Paths)
			{
				st = sp.GetStrokeAtTime(to, time);
				if (st != null)
				{
					StrokeMapping sm = new StrokeMapping();
					sm.Stroke = st;
					sm.StrokePath = sp;
					ans = (StrokeMapping[])Mem.AddToArray(ans, sm);
				}
			}
			return ans;
		}
	}

	/// <summary>
	/// Sometimes it is useful to map the 'real' Stroke (the output of the various
	/// animating methods) back to the StrokePath, in which case this class comes
	/// in. However, it is a simple class with nothing but public member variables,
	/// but is really only used in the return type for the GetInkAtTime method.
	/// </summary>
	internal class StrokeMapping
	{
		/// <summary>
		/// The stroke created in the Ink passed to GetInkAtTime, paired with the path it came from.
		/// </summary>
		public Stroke Stroke;
		public StrokePath StrokePath;
	}
}
