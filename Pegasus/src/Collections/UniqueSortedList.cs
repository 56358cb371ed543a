using System;
using System.Collections;

namespace Pegasus.Collections
{
	/// <summary>
	///		Simple wrapper around SortedList which guarantees contained items
	///		(sorted by key) are unique.
	/// </summary>
	/// <remarks>
	///		This class was implemented due to performance issues with the 
	///		ArrayList.Sort() method. Examination of the SortedList class as
	///		well as performance examinations of each showed the SortedList
	///		approach to be both easier to implement (this class) as well
	///		as faster in general than control of the sort by the programmer
	///		using the ArrayList.Sort() method.
	///		<p>&nbsp;</p>
	///		All objects contained in this object are "placeholder" values.
	///		The keys form the sort order.
	/// </remarks>
	public class UniqueSortedList : IEnumerable
	{
		SortedList list;
		
		/// <summary>
		/// Every key maps to this one shared object; values carry no meaning and only the keys are
		/// kept as items.
		/// </summary>
		static private object placeHolder = new object();
		
		#region Constructors
		/// <summary>
		///		Base constructor
		/// </summary>
		public UniqueSortedList()
		{
			list = new SortedList();
		}
		
		/// <summary />
		public UniqueSortedList( int capacity )
		{
			list = new SortedList( capacity );
		}
		
		/// <summary />
		public UniqueSortedList( IComparer comparer )
		{
			list = new SortedList( comparer );
		}
		
		/// <summary />
		public UniqueSortedList( IDictionary d )
		{
			list = new SortedList(d.Count);
			
			// Each value of d becomes an item, not its key; equal values collapse to one entry.
			foreach (DictionaryEntry de in d)
				Add(de.Value);
		}
		
		/// <summary />
		public UniqueSortedList( IComparer comparer, int capacity )
		{
			list = new SortedList( comparer, capacity );
		}

		/// <summary />
		public UniqueSortedList( IDictionary d, IComparer comparer )
		{
			// No capacity is preset here, unlike the constructor without a comparer.
			list = new SortedList( comparer );
			
			foreach (DictionaryEntry de in d)
				Add(de.Value);
		}
		#endregion
		
		#region Properties
		/// <summary>
		///		Number of items contained in collection
		/// </summary>
		public int Count
		{
			get {return list.Count;}
		}
		
		/// <summary>
		///		Array of all items contained in the collection.
		/// </summary>
		public object[] AllItems
		{
			get
			{
				object[] items = new object[list.Count];
				
				int i=0;
				// Enumerating the SortedList yields entries in key order, so the array comes out
				// sorted.
				foreach (DictionaryEntry o in list)
				{
					items[i] = o.Key;
					i++;
				}

				return items;
			}
		}
		
		/// <summary>
		///		Get the object at the specified index.
		/// </summary>
		public object this [int index]
		{
			get 
			{
				object ret = null;
				
				// Only the upper bound is checked here; a negative index goes on to
				// SortedList.GetKey.
				if (index < list.Count)
				{
					//find out what key is at the index position
					ret = list.GetKey( index );
				}
				else
				{
					throw new IndexOutOfRangeException( "Index must be less than the"
						+ " size of the UniqueSortedList and non-negative" );
				}
				
				return ret;
			}
		}
		#endregion
		
		/// <summary>
		///		Adds an item to the list in sorted order, but only if the item doesn't already
		///		exist in the list.
		/// </summary>
		/// <param name="o">
		///		Object to be added.
		/// </param>
		public void Add( object o )
		{
			// SortedList.Add throws on a duplicate key, so this check is what makes a repeated Add
			// a silent no-op.
			if (!list.ContainsKey(o))
				list.Add(o, placeHolder);
		}
			
		/// <summary>
		///		Determines whether an element is in the UniqueSortedList.
		/// </summary>
		/// <param name="key">
		///		The Object to locate in the UniqueSortedList.
		/// </param>
		/// <returns>
		///		Determines whether the an element with the given key
		///		is in the UniqueSortedList.
		/// </returns>
		public bool Contains( object key )
		{
			return list.ContainsKey(key);
		}
		
		/// <summary>
		///		Returns a sequential enumerator of the list.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return new UniqueSortedListEnumerator( this );
		}
		
		/// <summary>
		///		Enumerator class for the UniqueSortedList.
		/// </summary>
		private class UniqueSortedListEnumerator : IEnumerator
		{
			private UniqueSortedList sortedList;
			private object current;
			
			private int internalIndex;

			/// <summary>
			///		Class constructor.
			/// </summary>
			/// <param name="list">
			///		UniqueSortedList for which to create the enumerator.
			/// </param>	
			public UniqueSortedListEnumerator( UniqueSortedList list )
			{
				sortedList = list;
				Reset();
			}
			
			/// <summary>
			///		Resets the enumerator to the beginning of the list.
			/// </summary>
			public void Reset()
			{
				// Current is preset to the first item, and the first MoveNext returns that same
				// item because the index starts at 0.
				if ((sortedList != null) && (sortedList.list.Count > 0))
				{
					current = sortedList[0];
					internalIndex = 0;
				}
			}
			
			/// <summary>
			///		The current object in the enumeration.
			/// </summary>
			public object Current
			{
				get { return current; }
			}
			
			/// <summary>
			///		Advances the enumerator to the next item in the list. If there
			///		are no more items, the return value is false.
			/// </summary>
			public bool MoveNext()
			{
				// Count is read on every call, so this follows the live list rather than a
				// snapshot.
				if (internalIndex >= sortedList.Count)
					return false;
					
				current = sortedList[internalIndex];
				internalIndex+=1;
				return true;
			}
		}
	}
}
