/*
 * Checks that UniqueSortedList keeps ints in ascending order, drops a repeated value, and gives
 * the same order through enumeration, AllItems and its zero-based indexer.
 */
using System;
using System.Collections;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Collections;

namespace Pegasus.UnitTests.Collections
{
    [TestClass]
    public class UniqueSortedListTest
    {
        /// <summary>
        /// Items come out sorted, each once.
        /// </summary>
        [TestMethod]
        public void AddSortedUniqueTest()
        {
            UniqueSortedList list = new UniqueSortedList();
            // The input 3, 1, 3, 2 holds 3 twice, so the list must end with three items.
            foreach (int i in new int[] { 3, 1, 3, 2 })
            {
                list.Add(i);
            }

            ArrayList items = new ArrayList();
            foreach (object o in list)
            {
                items.Add(o);
            }

            CollectionAssert.AreEqual(new object[] { 1, 2, 3 }, items);
            CollectionAssert.AreEqual(new object[] { 1, 2, 3 }, list.AllItems);
            Assert.IsTrue(list.Contains(2));
            Assert.AreEqual(3, list[2]);
        }
    }
}
