using Microsoft.Ink;

namespace TorvoZo
{
	/// <summary>
	/// <para>The elements are referred to as 'Strokes', equating to the real Ink strokes.
	/// A series of StrokeIT objects forms the timeline.</para>
	/// </summary>
	internal class StrokePath
	{
		public StrokeIT[] StrokesIT;
		public bool DoesEnd;
		public float EndTime;

		// a human editing method that ensures that there is a stroke starting exactly
		// at the specified time-slot, copied from the stroke shown at that time.
		public void CopyToThisTime(float time)
		{
			StrokeIT ans;
			ans = GetAtOrPrevStroke(time);
			if (ans == null) return;
			if (ans.StartTime == time) return;
			Stroke st = GetStrokeAtTime(new Ink(), time);
			if (st == null) return;
			StrokeIT b = new StrokeIT();
			b.FromStroke(st);
			b.StartTime = time;
			b.Path = this;
			StrokesIT = (StrokeIT[])Mem.AddAfter(StrokesIT, b, ans.IndexInPath);
		}

		public void DeleteStrokeIT(StrokeIT sit)
		{
			this.StrokesIT = (StrokeIT[])Mem.Remove(StrokesIT, sit);
		}

		/// <summary>
		/// Adds the given windows Stroke to the path at the given time.
		/// </summary>
		/// <param name="st">The stroke to add</param>
		/// <param name="starttime">The time to define it as appearing</param>
		/// <returns>Returns the new (or overridden) StrokeIT</returns>
		public StrokeIT AddStroke(Stroke st, float starttime)
		{
			StrokeIT ans;
			if (StrokesIT.Length == 0)
			{
				ans = new StrokeIT(this);
				ans.StartTime = starttime;
				ans.FromStroke(st);
				StrokesIT = new StrokeIT[1];
				StrokesIT[0] = ans;
				return ans;
			}
			else
			{
				StrokeIT start = GetStrokeStartingAt(starttime);
				if (start != null)
				{
					start.FromStroke(st);
					return start;
				}
				start = this.GetPrevStroke(starttime);
				ans = new StrokeIT(this);
				ans.StartTime = starttime;
				ans.FromStroke(st);
				StrokesIT = (StrokeIT[])Mem.AddAfter(StrokesIT, ans, start == null ? -1 : start.IndexInPath);
				return ans;
			}
		}

		public bool PrevTimeEvent(float from, ref float prev)
		{
			if (DoesEnd)
				if (from > EndTime)
				{
					prev = EndTime;
					return true;
				}
			if (StrokesIT.Length == 0) return false;
			float next = StrokesIT[0].StartTime;
			if (from <= next ) return false;
			for (int i = 1; i < StrokesIT.Length; i++)
			{
				if (StrokesIT[i].StartTime < from)
					next = StrokesIT[i].StartTime;
			}
			prev = next;
			return true;
		}

		public bool NextTimeEvent(float from, ref float next)
		{
			foreach (StrokeIT sit in StrokesIT)
			{
				if (sit.StartTime > from)
				{
					next = sit.StartTime;
					return true;
				}
			}
			if (DoesEnd)
				if (EndTime > from)
				{
					next = EndTime;
					return true;
				}
			return false;
		}

		/// <summary>
		/// Gets the stroke that was last stroked before the given time. If no
		/// such stroke exists, it returns null. 
		/// </summary>
		public StrokeIT GetPrevStroke(float t)
		{
			if (StrokesIT.Length == 0) return null;
			int index = -1;
			for (int i = 0; index == -1 && i != StrokesIT.Length; i++)
			{
				if (t < StrokesIT[i].StartTime)
					index = i;
			}
			if (index == -1) 
				return StrokesIT[StrokesIT.Length-1];
			if (index == 0) return null;
			else return StrokesIT[index-1];
		}

		/// <summary>
		/// Gets the strokeit that starts at the given time, or failing that, the last stroke
		/// to have been started. If no strokes exist, it returns null. 
		/// </summary>
		public StrokeIT GetAtOrPrevStroke(float time)
		{
			StrokeIT st = GetStrokeStartingAt(time);
			if (st != null) return st;
			return GetPrevStroke(time);
		}

		public Stroke GetStrokeAtTime(Ink ink, float time)
		{
			if (StrokesIT.Length == 0) return null;
			if (StrokesIT[0].StartTime > time) return null;
			if (DoesEnd)
				if (time > EndTime) return null;

			Stroke st;
			StrokeIT a, b;

			a = GetStrokeStartingAt(time);
			if (a != null) return a.ToStroke(ink);

			a = GetPrevStroke(time);
			if (a.IndexInPath == StrokesIT.Length-1)
				return a.ToStroke(ink);
			b = StrokesIT[a.IndexInPath+1];

			time = (time - a.StartTime) / (b.StartTime - a.StartTime);
			st = StrokeIT.Interp(a, b, time, ink);
			return st;
		}

		/// <summary>
		/// Makes a minor attempt to prevent excessive re-smoothing when possible.
		/// If it returns true, then stroke to will point will be overwritten.
		/// If it returns false, then no changes were made.
		/// </summary>
		public bool QuickStrokeAtTime(StrokeIT to, float time)
		{
			if (StrokesIT.Length == 0) return false;
			if (StrokesIT[0].StartTime > time) return false;
			if (DoesEnd)
				if (time > EndTime) return false;

			StrokeIT a, b;

			a = GetStrokeStartingAt(time);
			if (a != null)
			{
				a.QuickToStroke(to);
				return true;
			}

			a = GetPrevStroke(time);
			if (a.IndexInPath == StrokesIT.Length-1)
			{
				a.QuickToStroke(to);
				return true;
			}
			b = StrokesIT[a.IndexInPath+1];

			time = (time - a.StartTime) / (b.StartTime - a.StartTime);
			InkInterp.Interp(a.Points, b.Points, time, to.Points);
			to.Colour = InkInterp.Interp(a.Colour, b.Colour, time);
			to.Width = InkInterp.Interp(a.Width, b.Width, time);
			if (a.Pressure != null && b.Pressure != null && to.Pressure != null)
				InkInterp.Interp(a.Pressure, b.Pressure, time, to.Pressure);
			return true;
		}

		public StrokeIT GetStrokeStartingAt(float time)
		{
			for (int i = 0; i != StrokesIT.Length; i++)
				if (StrokesIT[i].StartTime == time) return StrokesIT[i];
			return null;
		}

		public StrokePath()
		{
			StrokesIT = new StrokeIT[0];
			DoesEnd = false;
			EndTime = 0;
		}
	}
}
