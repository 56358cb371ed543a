using System;
using System.Collections.Generic;

using Pegasus.Diagnostics;

namespace Pegasus.Runtime.Serialization.Formatters {
    /// <summary>
    /// Type maintainer for the serialization/deserialization process.  A ID is given for a type, and exists in parallel mimicking the idea object ids
    /// the same idea but with different identifiers.  ID "zero" is a reserved id to identify that the type is null.
    /// </summary>
    /// <remarks>This class canot maintain a type id for a surrogate to a different type</remarks>
    class FormatterTypeManager : System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<long, Type>> {
        /// <summary>
        /// Values for the type id's
        /// </summary>
        private long m_typeIndex = 1;

        /// <summary>
        /// Maintaines the type, id combinations.
        /// </summary>
        private Dictionary<long, Type> m_typeTable = new Dictionary<long, Type>();

        /// <summary>
        /// An unknown id returns null; this includes the reserved id 0.
        /// </summary>
        public Type GetType(long typeId) {
            if (m_typeTable.ContainsKey(typeId)) {
                return m_typeTable[typeId];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Gets the id of a type (if the type is already in the list), otherwise a new id is assigned to the given type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public long GetTypeId(Type type) {
            // Lookup by value is a linear scan, so its cost grows with the number of registered
            // types.
            if (m_typeTable.ContainsValue(type)) {
                foreach (KeyValuePair<long, Type> kvp in m_typeTable) {
                    if (type.Equals(kvp.Value)) {
                        return kvp.Key;
                    }
                }
            } else {
                // New ids come from the counter, which RegisterType keeps above every explicit id,
                // so an automatic id never collides with a registered one.
                long typeId = m_typeIndex;
                m_typeIndex++;
                m_typeTable.Add(typeId, type);
                return typeId;
            }
            throw new Exception("Table contains value but could not locate the key.");
        }

        /// <summary>
        /// Registers a type (and its associated id).  The Id cannot be reused.  Some id's may have "holes" (not assigned).
        /// </summary>
        /// <param name="type"></param>
        /// <param name="typeId"></param>
        public void RegisterType(Type type, long typeId) {
            ParamCode.AssertNotNull(type, "type");
            ParamCode.AssertRange(typeId, 1, Int64.MaxValue, "typeId");
            if (m_typeTable.ContainsKey(typeId)) {
                throw new ArgumentException("There is an type already registered with the given id");
            }
            // Moving the counter past typeId keeps later automatic ids clear of it. For example,
            // registering 5 on a fresh manager makes the next automatic id 6 and leaves 1 to 4
            // unassigned.
            if (m_typeIndex <= typeId) {
                m_typeIndex = typeId + 1;
            }
            m_typeTable.Add(typeId, type);
        }

        /// <summary>
        /// Numbering restarts at 1, so ids issued before the reset must not be mixed with ids
        /// issued after it.
        /// </summary>
        public void Reset() {
            m_typeIndex = 1;
            m_typeTable.Clear();
        }

        #region IEnumerable<KeyValuePair<long,Type>> Members

        public System.Collections.Generic.IEnumerator<KeyValuePair<long, Type>> GetEnumerator() {
            return m_typeTable.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return m_typeTable.GetEnumerator();
        }
        #endregion
   }
}
