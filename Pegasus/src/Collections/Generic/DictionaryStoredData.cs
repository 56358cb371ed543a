using System;
using System.Collections.Generic;
using System.IO;

using Pegasus.Runtime.Serialization.Formatters.Xml;

namespace Pegasus.Collections.Generic
{
    /// <summary>
    /// A dictionary kept in a file, written and read with the XmlFormatter2.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys</typeparam>
    /// <typeparam name="TValue">The type of the values</typeparam>
    public abstract class DictionaryStoredData<TKey, TValue> : Dictionary<TKey, TValue>
    {
        private string m_filename;

        /// <summary>
        /// Initializes a new instance, loading the store when its file exists.
        /// </summary>
        /// <param name="folder">The special folder that holds the store</param>
        /// <param name="storeName">The name of the store</param>
        protected DictionaryStoredData(Environment.SpecialFolder folder, string storeName)
        {
            m_filename = Path.Combine(Path.Combine(Environment.GetFolderPath(folder), "Pegasus"), storeName + ".xml");
            if (File.Exists(m_filename))
            {
                using (FileStream stream = File.OpenRead(m_filename))
                {
                    foreach (KeyValuePair<TKey, TValue> pair in (Dictionary<TKey, TValue>) new XmlFormatter2().Deserialize(stream))
                    {
                        this[pair.Key] = pair.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the file that holds the store.
        /// </summary>
        public string Filename
        {
            get { return m_filename; }
        }

        /// <summary>
        /// Write the dictionary to its file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_filename));
            using (FileStream stream = File.Create(m_filename))
            {
                new XmlFormatter2().Serialize(stream, new Dictionary<TKey, TValue>(this));
            }
        }
    }

    /// <summary>
    /// A dictionary kept for all users of the machine.
    /// </summary>
    public class DictionaryApplicationData<TKey, TValue> : DictionaryStoredData<TKey, TValue>
    {
        /// <summary>
        /// Initializes a new instance, loading the store when its file exists.
        /// </summary>
        /// <param name="storeName">The name of the store</param>
        public DictionaryApplicationData(string storeName)
            : base(Environment.SpecialFolder.CommonApplicationData, storeName)
        {
        }
    }

    /// <summary>
    /// A dictionary kept for the current user.
    /// </summary>
    public class DictionaryUserData<TKey, TValue> : DictionaryStoredData<TKey, TValue>
    {
        /// <summary>
        /// Initializes a new instance, loading the store when its file exists.
        /// </summary>
        /// <param name="storeName">The name of the store</param>
        public DictionaryUserData(string storeName)
            : base(Environment.SpecialFolder.ApplicationData, storeName)
        {
        }
    }
}
