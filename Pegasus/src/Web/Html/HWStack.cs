/*
 * Holds growable storage of reusable slots for an HTML writer, and an attribute record whose value
 * falls back to a DTD default. Push grows the array by the fixed growth step when it is full and
 * returns the object already in the new slot, which is null the first time, so callers fill slots
 * through the indexer and reuse them later.
 */
using System;
using System.Collections;

namespace Pegasus.Web.Html
{
	/// <summary>
	/// Stack bases storage for hTML Writer
	/// </summary>
	internal class HWStack
	{
		/////////////////////////////////////////////////////////////////////
		// fields
		/////////////////////////////////////////////////////////////////////
		private object[] items;
		private int size;
		private int count;
		private int growth;

		public HWStack(int growth)
		{ this.growth = growth; }

		public int Count { 
			get { return count; } 
			set { count = value; } 
		}

		public int Size { get { return size; } }

		public object this[int i]
		{
			// The bounds check uses size, not count, so slots above the top still return their old
			// objects.
			get { return i<0 || i>=size ? null : items[i]; }
			set { items[i] = value; }
		}

		public object Pop()
		{
			count--;
			// Returns the new top, not the removed item: count 3 becomes 2 and items[1] is
			// returned, and null comes back once count reaches 0.
			return count>0 ?items[count-1]:null;
		}

		public object Push()
		{
			if (count==size)
			{	
				int newsize = size+growth;

				object[] newitems = new object[newsize];

				if (items!=null)
					Array.Copy(items,newitems,size);

				size  = newsize;
				items = newitems;
			}

			return items[count++];
		}

		public void RemoveAt(int i)
		{	
			items[i]=null;

			// Moves the later items down one place: with count 4, removing 1 copies items 2 and 3
			// into slots 1 and 2.
			Array.Copy(items, i+1, items,i, count-i-1);

			count--;
		}	
	}

	internal class Attribute {
		internal string Name;
		internal AttDef DtdType;
		internal char QuoteChar;
		internal string literalValue;

		public void Reset(string name, string value, char quote) {
			Name = name;
			literalValue = value;
			QuoteChar = quote;
			// Clears DtdType so that a reused record does not keep the previous DTD default.
			DtdType = null;
		}

		public string Value {
			get { 
				// A literal value comes first, then the DTD default, and otherwise null.
				if (literalValue != null) {
					return literalValue;
				} 
				if (DtdType != null) {
					return DtdType.Default;
				}
				return null;
			} 
			set { literalValue = value; }
		}

		public bool IsDefault {
			get {
				return literalValue == null;
			}
		}
	}
}
