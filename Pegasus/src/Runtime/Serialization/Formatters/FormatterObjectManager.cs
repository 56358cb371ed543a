#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using Pegasus.Diagnostics;

#endregion

namespace Pegasus.Runtime.Serialization.Formatters {
    /// <summary>
    ///     Provides functions related to formatters.
    /// </summary>
	internal class FormatterObjectManager {
        #region Declarations

        /// <summary>
        /// Caches the four serialization hook methods found on one type; each stays null when the
        /// type declares no method with that attribute.
        /// </summary>
        private class TypeEventInfo {
            public Type Type;
            public MethodInfo OnSerializingMethod;
            public MethodInfo OnSerializedMethod;
            public MethodInfo OnDeserializingMethod;
            public MethodInfo OnDeserializedMethod;
        }

        /// <summary>
        /// ObjectId names a registered placeholder; the fixup pass casts it to IObjectReference, so
        /// any other kind of object fails there with InvalidCastException.
        /// </summary>
        private class ObjectFixupInfo {
            public long ObjectId;
        }

        /// <summary>
        /// Records that the real object must be written into a field or property of the object
        /// registered as ParentObjectId.
        /// </summary>
        private class ObjectFixupInfoMember : ObjectFixupInfo {
            public long ParentObjectId;
            public MemberInfo ParentMemberInfo;
        }

        /// <summary>
        /// Records that the real object must be written into one slot of an array.
        /// </summary>
        private class ObjectFixupInfoArray : ObjectFixupInfo {
            public Array Array;
            public int Index;
        }

        #endregion

        #region Methods

        #region Public
        
		/// <summary>
		///     Create an object of this type.
        /// </summary>
		public FormatterObjectManager() { }

		/// <summary>
		///     Get or set the id of the root object
        /// </summary>
        public long RootObjectId {
            get { 
                return m_rootObjectId; 
            }

            // Only the first assignment after construction or Reset sticks, so the first id handed
            // out or registered becomes the root and later ids leave it unchanged.
            set {
                if(m_rootObjectId == 0)
                    m_rootObjectId = value;
            }
        }

		/// <summary>
		///		Gets the id of an object.
		/// </summary>
		/// <param name="value">
		///		The object to find the id for.
		/// </param>
		/// <returns>
		///		The objects id.
		/// </returns>	
		public long GetObjectId(object value) {
			ParamCode.AssertNotNull(value, "value");

            // Linear scan matched by reference, so two distinct objects that compare equal keep
            // their own ids. Not found returns 0, which no id uses because ids start at 1.
            foreach(KeyValuePair<long, object> pair in m_objectTable) {
                if(Object.ReferenceEquals(pair.Value, value))
                    return pair.Key;
            }

			return 0;
		}

		/// <summary>
		///		Gets the id of an object.
		/// </summary>
		/// <remarks>
		///		If the object does not have an id it will be added.
		/// </remarks>
		/// <param name="value">
		///		The object to find the id for.
		/// </param>
		/// <param name="firstTime">
		///		True of this is the first time the id has been requested for this object.
		/// </param>
		/// <returns>
		///		The objects id.
		/// </returns>	
        public long GetObjectId(object value, out bool firstTime) {
			ParamCode.AssertNotNull(value, "value");

            long objectId = 0;

            firstTime = false;

            // Matched by reference as in GetObjectId, where 0 means the object has no id yet.
            objectId = GetObjectId(value);
            if(objectId == 0) {
                firstTime = true;

                // New ids come from the running counter, e.g. after Reset the first new object
                // gets 1 and the next gets 2.
                objectId = m_objectIndex;

                m_objectIndex++;
                m_objectTable.Add(objectId, value);

                RootObjectId = objectId;
            }

            return objectId;
        }

		/// <summary>
		///		Gets an object with a specific id.
		/// </summary>
		/// <param name="objectId">
		///		The id of the object to be retrieved.
		/// </param>
		/// <returns>
		///		The object with the given id.
		/// </returns>	
        public object GetObject(long objectId) {
			// Ids below 1 are rejected; an id never registered throws KeyNotFoundException from
			// the dictionary.
			ParamCode.AssertRange(objectId, 1, long.MaxValue, "objectId");

            return m_objectTable[objectId];
        }

		/// <summary>
		///		Registers an object with an id.
		/// </summary>
		/// <param name="value">
		///		The object to be registered.
		/// </param>
		/// <param name="objectId">
		///		The id of the object to be registered.
		/// </param>
        public void RegisterObject(object value, long objectId) {
			ParamCode.AssertNotNull(value, "value");
			ParamCode.AssertRange(objectId, 1, long.MaxValue, "objectId");

            if(m_objectTable.ContainsKey(objectId))
                throw new ArgumentException("There is an object already registered with the given id");

            // Moves the counter past the highest registered id so later automatic ids cannot
            // collide, e.g. registering 7 while the counter is 3 moves it to 8; a lower id leaves
            // it alone.
            if(m_objectIndex <= objectId)
                m_objectIndex = objectId + 1;

            m_objectTable.Add(objectId, value);

            RootObjectId = objectId;
        }

        /// <summary>
        /// The id must already exist; the new object takes over that id, and the root id does not
        /// change.
        /// </summary>
        public void ReplaceObject(object value, long objectId) {
			ParamCode.AssertNotNull(value, "value");
			ParamCode.AssertRange(objectId, 1, long.MaxValue, "objectId");

            if(m_objectTable.ContainsKey(objectId) == false)
                throw new ArgumentException("There is no object registered with the given id");

            m_objectTable[objectId] = value;
        }

        public void RegisterObjectReferenceFixup(long objectId, long parentObjectId, MemberInfo parentMemberInfo) {
            // With a parent id of 0 or less, or no member, nothing is recorded and no fixup will
            // happen.
            if(parentObjectId > 0 && parentMemberInfo != null) {
                ObjectFixupInfoMember objectFixupInfo = new ObjectFixupInfoMember();

                objectFixupInfo.ObjectId = objectId;
                objectFixupInfo.ParentObjectId = parentObjectId;
                objectFixupInfo.ParentMemberInfo = parentMemberInfo;

                m_objectFixupStack.Push(objectFixupInfo);
            }
        }

        public void RegisterObjectReferenceFixup(long objectId, Array array, int index) {
            // A null array records nothing. The index is not checked until the fixup pass, where a
            // bad index throws from Array.SetValue.
            if(array != null) {
                ObjectFixupInfoArray objectFixupInfo = new ObjectFixupInfoArray();

                objectFixupInfo.ObjectId = objectId;
                objectFixupInfo.Array = array;
                objectFixupInfo.Index = index;

                m_objectFixupStack.Push(objectFixupInfo);
            }
        }

        public void FixupObjectGraph() {
            // Stack order applies fixups last-registered first. Each entry is popped before it is
            // applied, so if one throws, it is dropped and the rest stay queued.
            while(m_objectFixupStack.Count > 0) {
                ObjectFixupInfo objectFixupInfo = m_objectFixupStack.Pop();

                // Any entry that is not a member fixup is treated as an array fixup.
                if(objectFixupInfo is ObjectFixupInfoMember)
                    FixupObjectGraphMember((ObjectFixupInfoMember)objectFixupInfo);
                else
                    FixupObjectGraphArray((ObjectFixupInfoArray)objectFixupInfo);
            }
        }

        /// <summary>
        /// Sets the element at a position counted in the order the array's elements are enumerated
        /// (the last dimension fastest), so it serves an array of any rank.
        /// </summary>
        public static void SetArrayValue(Array array, object value, int index) {
            int[] indices = new int[array.Rank];
            for(int dimension = array.Rank - 1; dimension >= 0; dimension--) {
                indices[dimension] = index % array.GetLength(dimension);
                index /= array.GetLength(dimension);
            }
            array.SetValue(value, indices);
        }

        /// <summary>
        /// The length of each dimension, such as "2,3": what the formatters write for an array of
        /// more than one dimension, so that it is read back with its rank.
        /// </summary>
        public static string GetArrayLengths(Array array) {
            return string.Join(",", Enumerable.Range(0, array.Rank).Select(array.GetLength));
        }

        /// <summary>
        /// Creates an array with the lengths that GetArrayLengths gave, or, where there are none,
        /// of one dimension with count elements.
        /// </summary>
        public static Array CreateArray(Type elementType, string lengths, int count) {
            return Array.CreateInstance(elementType, (lengths != null) ? Array.ConvertAll(lengths.Split(','), int.Parse) : new int[] { count });
        }

        public void FireOnSerializingEvent(object value) {
            ParamCode.AssertNotNull(value, "value");

            // Hooks run by reflection with the context from Reset; an exception inside a hook
            // arrives wrapped in TargetInvocationException.
            TypeEventInfo typeEventInfo = RegisterType(value.GetType());

            if(typeEventInfo.OnSerializingMethod != null)
                typeEventInfo.OnSerializingMethod.Invoke(value, new object[] { m_context });
        }

        public void FireOnSerializedEvent(object value) {
            ParamCode.AssertNotNull(value, "value");

            TypeEventInfo typeEventInfo = RegisterType(value.GetType());

            if(typeEventInfo.OnSerializedMethod != null)
                typeEventInfo.OnSerializedMethod.Invoke(value, new object[] { m_context });
        }

        public void FireOnDeserializingEvent(object value) {
            ParamCode.AssertNotNull(value, "value");

            TypeEventInfo typeEventInfo = RegisterType(value.GetType());

            if(typeEventInfo.OnDeserializingMethod != null)
                typeEventInfo.OnDeserializingMethod.Invoke(value, new object[] { m_context });
        }

        public void FireOnDeserializedEvent(object value) {
            ParamCode.AssertNotNull(value, "value");

            TypeEventInfo typeEventInfo = RegisterType(value.GetType());

            if(typeEventInfo.OnDeserializedMethod != null)
                typeEventInfo.OnDeserializedMethod.Invoke(value, new object[] { m_context });
        }

        public void FireOnDeserializationCompleteEvent() {
            // Visits every registered object, placeholders included, in dictionary order, and
            // passes this manager as the sender.
            foreach(object value in m_objectTable.Values) {
                if(value is IDeserializationCallback)
                    ((IDeserializationCallback)value).OnDeserialization(this);
            }
        }

		/// <summary>
		/// Clears objects, root id and pending fixups, but keeps the per-type hook cache across
		/// runs.
		/// </summary>
		public void Reset(StreamingContext context) {
            m_context = context;
            m_objectIndex = 1;

            m_objectTable.Clear();
            m_rootObjectId = 0;

            m_objectFixupStack.Clear();
		}

		#endregion

		#region Private

		private TypeEventInfo RegisterType(Type type) {
			TypeEventInfo typeEventInfo = null;

            // Results are cached by type so reflection over a type's methods happens once.
            if(m_typeTable.ContainsKey(type))
                typeEventInfo = m_typeTable[type];
            else {
                typeEventInfo = new TypeEventInfo();

                typeEventInfo.Type = type;
                typeEventInfo.OnSerializingMethod = GetMethodWithAttribute(type, typeof(OnSerializingAttribute));
                typeEventInfo.OnSerializedMethod = GetMethodWithAttribute(type, typeof(OnSerializedAttribute));
                typeEventInfo.OnDeserializingMethod = GetMethodWithAttribute(type, typeof(OnDeserializingAttribute));
                typeEventInfo.OnDeserializedMethod = GetMethodWithAttribute(type, typeof(OnDeserializedAttribute));

                m_typeTable.Add(type, typeEventInfo);
            }

            return typeEventInfo;
		}

		private MethodInfo GetMethodWithAttribute(Type type, Type attributeType) {
            // DeclaredOnly means hooks declared on a base class are not found for a derived
            // runtime type.
            MethodInfo[] methodInfos = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);

			foreach(MethodInfo methodInfo in methodInfos) {
				object[] attributes = methodInfo.GetCustomAttributes(attributeType, false);

				// Only the first method carrying the attribute is used; any further one is
				// ignored.
				if(attributes.Length > 0)
                    return methodInfo;
			}

			return null;
		}

        private void FixupObjectGraphMember(ObjectFixupInfoMember fixupInfo) {
            // GetRealObject is called once per fixup, so a placeholder referenced from several
            // places is asked several times.
            IObjectReference objectReference = (IObjectReference)m_objectTable[fixupInfo.ObjectId];
            object realObject = objectReference.GetRealObject(m_context);

            object parentObject = m_objectTable[fixupInfo.ParentObjectId];

            if(fixupInfo.ParentMemberInfo is FieldInfo) {
                FieldInfo fieldInfo = (FieldInfo)fixupInfo.ParentMemberInfo;
                fieldInfo.SetValue(parentObject, realObject);
            }
            else if(fixupInfo.ParentMemberInfo is PropertyInfo) {
                PropertyInfo propertyInfo = (PropertyInfo)fixupInfo.ParentMemberInfo;
                // A null index array means only non-indexed properties can be set.
                propertyInfo.SetValue(parentObject, realObject, null);
            }
            else
                throw new SerializationException("Unknow member information to fixup object with");
        }

        private void FixupObjectGraphArray(ObjectFixupInfoArray fixupInfo) {
            IObjectReference objectReference = (IObjectReference)m_objectTable[fixupInfo.ObjectId];
            object realObject = objectReference.GetRealObject(m_context);

            SetArrayValue(fixupInfo.Array, realObject, fixupInfo.Index);
        }

        #endregion

        #region Members

		/// <summary>
		/// Ids start at 1 so that 0 can mean "no id" for GetObjectId and RootObjectId.
		/// </summary>
		private long m_objectIndex = 1;
        private long m_rootObjectId;
		private Dictionary<Type, TypeEventInfo> m_typeTable = new Dictionary<Type, TypeEventInfo>();
		private Dictionary<long, object> m_objectTable = new Dictionary<long, object>();
        private StreamingContext m_context = new StreamingContext();
        private Stack<ObjectFixupInfo> m_objectFixupStack = new Stack<ObjectFixupInfo>();

        #endregion

        #endregion
    }
}
