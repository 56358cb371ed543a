using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Collections.Generic;

namespace Pegasus.UnitTests.Collections.Generic
{
    [TestClass]
    public class DictionaryCacheTest
    {
        /// <summary>
        /// Stores, replaces and removes values by key; the key and value lists follow the changes.
        /// </summary>
        [TestMethod]
        public void StoreAndRemoveTest()
        {
            DictionaryCache<string, int> cache = new DictionaryCache<string, int>();
            cache.Add("a", 1);
            cache["b"] = 2;
            Assert.AreEqual(2, cache.Keys.Count);

            cache["a"] = 10;
            Assert.IsTrue(cache.Remove("b"));

            int value;
            Assert.IsTrue(cache.TryGetValue("a", out value));
            Assert.AreEqual(10, value);
            Assert.IsFalse(cache.TryGetValue("b", out value));
            CollectionAssert.AreEqual(new int[] { 10 }, new List<int>(cache.Values));
        }

        /// <summary>
        /// An entry past its time to live is no longer found, listed or counted.
        /// </summary>
        [TestMethod]
        public void ExpiryTest()
        {
            DictionaryCache<int, string> cache = new DictionaryCache<int, string>(0);
            cache.Add(1, "one");
            System.Threading.Thread.Sleep(20);

            string value;
            Assert.IsFalse(cache.TryGetValue(1, out value));
            Assert.AreEqual(0, cache.Values.Count);
            Assert.AreEqual(0, cache.Count);
        }
    }
}
