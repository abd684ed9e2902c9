using System;

namespace TorvoZo
{
	/// <summary>
	/// A collection of generic programming utilities that allow us to treat arrays
	/// as though they are dynamic.
	/// </summary>
	internal class Mem
	{
		public static object[] NewArray(object[] likeme, int length)
		{
			object[] intArgs = new object[1];
			intArgs[0] = length;

			return (object[])Activator.CreateInstance(likeme.GetType(), intArgs);
		}

		public static bool Includes(object[] ar, object ob)
		{
			for (int i = 0; i != ar.Length; i++)
				if (ar[i] == ob) return true;
			return false;
		}

		public static object[] Remove(object[] ar, object ob)
		{
			if (!Includes(ar, ob)) return ar;
			object[] ans;
			ans = NewArray(ar, ar.Length-1);
			int index = 0;
			for (int i = 0; i != ar.Length; i++)
			{
				if (ar[i] != ob)
				{
					ans[index] = ar[i];
					index++;
				}
			}
			return ans;
		}

		// inserts an element into the array right after 'after'
		// ie, if after=0, then it puts it at index 1
		public static object[] AddAfter(object[] ar, object ob, int after)
		{
			if (ar == null)
			{
				object[] ans = NewArray(ar, 2);
				ans[0] = ob;
				return ans;
			}

			int index = 0;
			object[] na = NewArray(ar, ar.Length+1);
			for (int i = 0; i != ar.Length; i++)
			{
				if ((after + 1) == i)
				{
					na[index] = ob;
					index++;
				}
				na[index] = ar[i];
				index++;				
			}
			if (after >= (ar.Length-1))
				na[ar.Length] = ob;
			return na;
		}

		public static object[] AddToArray(object[] ar, object ob)
		{
			if (ar == null)
			{
				object[] na = NewArray(ar, 1);
				na[0] = ob;
				return na;
			}
			object[] ans = NewArray(ar, ar.Length+1);
			for (int i = 0; i != ar.Length; i++)
				ans[i] = ar[i];
			ans[ar.Length] = ob;
			return ans;
		}

		public static int GetIndex(object[] ar, object ob)
		{
			for (int i = 0; i != ar.Length; i++)
				if (ar[i] == ob) return i;
			return -1;
		}
	}
}
