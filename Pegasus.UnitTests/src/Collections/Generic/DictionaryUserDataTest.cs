/*
 * Checks that a named user-data dictionary written with Save is read back by a second instance
 * built from the same name, and that both use the same file.
 */
using System;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Collections.Generic;

namespace Pegasus.UnitTests.Collections.Generic
{
    [TestClass]
    public class DictionaryUserDataTest
    {
        /// <summary>
        /// A saved store is loaded again by a new instance of the same name.
        /// </summary>
        [TestMethod]
        public void SaveThenLoadTest()
        {
            // The "N" form of a Guid is 32 hex digits with no hyphens, so each run gets its own
            // store name.
            DictionaryUserData<string, int> data = new DictionaryUserData<string, int>("UnitTest" + Guid.NewGuid().ToString("N"));
            try
            {
                data["answer"] = 42;
                data.Save();

                // The second instance gets only the file's base name, so the Filename check below
                // shows the file path comes from that name.
                DictionaryUserData<string, int> loaded = new DictionaryUserData<string, int>(Path.GetFileNameWithoutExtension(data.Filename));
                Assert.AreEqual(data.Filename, loaded.Filename);
                Assert.AreEqual(42, loaded["answer"]);
            }
            finally
            {
                // Runs even when an assertion fails; File.Delete does nothing if Save never
                // created the file.
                File.Delete(data.Filename);
            }
        }
    }
}
