// -------------------------------------------------------------------
// ExplorerNodeCollection
// A collection of ExplorerNode items.  This collection cannot contain
// two nodes with the same Key.
//
// To find an item by key, use the ContainsKey method and the [] 
// notation (the class acts like a Dictionary on this item).
// -------------------------------------------------------------------
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace Pegasus.Windows.Forms.Explorer
{
   /// <summary>
   /// Keeps ExplorerNode items in order in a list and also indexes each node that has a non-empty
   /// Key in a dictionary, so nodes can be reached by position or by key. Add and Insert put a node
   /// into both stores and then raise OnNodeAdded. Remove and RemoveAt take it out of both and then
   /// raise OnNodeRemoved. Clear raises OnCollectionClearing, empties both stores, then raises
   /// OnCollectionCleared. Adding a second node under a key already held makes Dictionary.Add throw
   /// ArgumentException.
   /// </summary>
   public class ExplorerNodeCollection : IList<ExplorerNode>
   {
      // ----- Private fields -------------
      private List<ExplorerNode> m_nodeList = new List<ExplorerNode>();
      /// <summary>
      /// Holds the same node objects as m_nodeList, but only those whose Key is neither null nor
      /// empty, so keyless nodes are reachable by index alone.
      /// </summary>
      private Dictionary<string, ExplorerNode> m_nodeKeyTable = new Dictionary<string, ExplorerNode>();
      private bool m_readOnly = false;

      // ----- Events ---------------------
      public event EventHandler<EventArgs> OnCollectionClearing;
      public event EventHandler<EventArgs> OnCollectionCleared;
      /// <summary>
      /// Raised only after the node is already in both stores, so handlers can look it up by index
      /// or key.
      /// </summary>
      public event EventHandler<ExplorerEventArgs> OnNodeAdded;
      public event EventHandler<ExplorerEventArgs> OnNodeRemoved;

      // ------ Public properties ---------
      public int Count
      {
         get
         {
            return m_nodeList.Count;
         }
      }

      public bool IsReadOnly
      {
         get
         {
            return m_readOnly;
         }
      }

      public ExplorerNode this[int index]
      {
         get
         {
            return m_nodeList[index];
         }
         set
         {
            ThrowIfReadOnly();
            // The key table follows the list: the old node's key goes and the new node's comes.
            if (null != m_nodeList[index])
               RemoveKeyTable(m_nodeList[index]);
            if (null != value)
               AddKeyTable(value);
            // Replacing by index raises neither OnNodeAdded nor OnNodeRemoved, and a null value is
            // kept in the list without a key entry.
            m_nodeList[index] = value;
         }
      }

      public ExplorerNode this[string key]
      {
         get
         {
            // Throws KeyNotFoundException for an absent key; ContainsKey or IndexOf(string) tests
            // first without throwing.
            return m_nodeKeyTable[key];
         }
         // The table entry uses the node's own Key, not this key: this["a"] = node whose Key is
         // "b" leaves the node findable under "b" only. Only the Add branch raises OnNodeAdded.
         set
         {
            ThrowIfReadOnly();
            // The node goes into the list too: in place of the node with the key, else at the end.
            if (m_nodeKeyTable.ContainsKey(key))
               this[IndexOf(key)] = value;
            else
               Add(value);
         }
      }

      // ------- Public methods ------------
      public void Add(ExplorerNode node)
      {
         m_nodeList.Add(node);
         AddKeyTable(node);
         FireOnNodeAdded(node);
      }

      public void Add(string text)
      {
         ExplorerNode node = new ExplorerNode();
         node.Text = text;
         Add(node);
      }

      public void Add(string key, string text)
      {
         ExplorerNode node = new ExplorerNode();
         node.Key = key;
         node.Text = text;
         Add(node);
      }

      /// <summary>
      /// Later nodes shift up one place; index may be from 0 to Count, where Count appends.
      /// </summary>
      public void Insert(int index, ExplorerNode node)
      {
         m_nodeList.Insert(index, node);
         AddKeyTable(node);
         FireOnNodeAdded(node);
      }

      public bool Contains(ExplorerNode node)
      {
         return m_nodeList.Contains(node);
      }

      public bool ContainsKey(string key)
      {
         return m_nodeKeyTable.ContainsKey(key);
      }

      public int IndexOf(ExplorerNode node)
      {
         return m_nodeList.IndexOf(node);
      }

      public int IndexOf(string key)
      {
         // Finds the node by key, then scans the list for it, so the cost grows with Count; an
         // unknown key gives -1.
         if (m_nodeKeyTable.ContainsKey(key))
            return IndexOf(m_nodeKeyTable[key]);
         else
            return -1;
      }

      public void CopyTo(ExplorerNode[] array)
      {
         m_nodeList.CopyTo(array);
      }

      public void CopyTo(ExplorerNode[] array, int arrayIndex)
      {
         m_nodeList.CopyTo(array, arrayIndex);
      }

      /// <summary>
      /// Clearing handlers still see every node, and no OnNodeRemoved is raised for the nodes
      /// dropped here.
      /// </summary>
      public void Clear()
      {
         FireOnCollectionClearing();

         m_nodeList.Clear();
         m_nodeKeyTable.Clear();

         FireOnCollectionCleared();
      }

      public bool Remove(ExplorerNode node)
      {
         // The key entry is dropped even if the list does not hold the node; the event fires only
         // when the list removal returns true.
         RemoveKeyTable(node);
         bool result = m_nodeList.Remove(node);

         if (result)
            FireOnNodeRemoved(node);

         return result;
      }

      public bool Remove(string key)
      {
         // An unknown key returns false without touching the list.
         return (m_nodeKeyTable.ContainsKey(key)) ? Remove(m_nodeKeyTable[key]) : false;
      }

      public void RemoveAt(int index)
      {
         // An out-of-range index throws here, before either store changes.
         ExplorerNode node = m_nodeList[index];
         m_nodeList.RemoveAt(index);

         if (null != node)
         {
            RemoveKeyTable(node);
            FireOnNodeRemoved(node);
         }
      }

      // ------ Interface methods --------
      public IEnumerator<ExplorerNode> GetEnumerator()
      {
         return m_nodeList.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return m_nodeList.GetEnumerator();
      }

      // --------- Private methods --------
      private void AddKeyTable(ExplorerNode node)
      {
         // Null or empty keys are skipped, so any number of keyless nodes can coexist.
         if (!(String.IsNullOrEmpty(node.Key)))
            m_nodeKeyTable.Add(node.Key, node);
      }

      /// <summary>
      /// Only the two indexer setters call this check.
      /// </summary>
      private void ThrowIfReadOnly()
      {
         if (m_readOnly)
            throw new ReadOnlyException("The collection is read-only");
      }

      private void RemoveKeyTable(ExplorerNode node)
      {
         // Dictionary.Remove on an absent key just returns false, so this never throws for a
         // missing entry.
         if (!(String.IsNullOrEmpty(node.Key)))
            m_nodeKeyTable.Remove(node.Key);
      }

      private void FireOnCollectionClearing()
      {
         // Handlers run synchronously on the caller's thread, before the calling method returns.
         if (null != OnCollectionClearing)
            OnCollectionClearing(this, EventArgs.Empty);
      }

      private void FireOnCollectionCleared()
      {
         if (null != OnCollectionCleared)
            OnCollectionCleared(this, EventArgs.Empty);
      }

      private void FireOnNodeAdded(ExplorerNode node)
      {
         if (null != OnNodeAdded)
            OnNodeAdded(this, new ExplorerEventArgs(node));
      }

      private void FireOnNodeRemoved(ExplorerNode node)
      {
         if (null != OnNodeRemoved)
            OnNodeRemoved(this, new ExplorerEventArgs(node));
      }
   }
}
