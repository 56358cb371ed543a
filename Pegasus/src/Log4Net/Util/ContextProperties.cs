using System;

using log4net.Util;

namespace Pegasus.Log4Net.Util {
	/// <summary>
	/// Base class for <c>Context</c> properties implementations.
	/// </summary>
	/// <remarks>
	/// This class defines a basic property map accessor API. This
	/// is used to set arbitrary <i>key</i>-<i>value</i> pairs
	/// against an implementation. There are two concrete implementations
	/// of this interface, the <see cref="GlobalContextProperties"/>
	/// and the <see cref="ThreadContextProperties"/>).
	/// </remarks>
	public abstract class ContextPropertiesBase {
		/// <summary>
		/// Gets or sets the value of a property
		/// </summary>
		/// <value>
		/// The value for the property with the specified key
		/// </value>
		/// <remarks>
		/// This property map is very dynamic. The values it can
		/// hold can be changed at any point in time.
		/// </remarks>
		public abstract object this[string key] {
			get;
			set;
		}
	}

	/// <summary>
	/// Concrete implementation of <c>ContextProperties</c> suitable
	/// for thread contexts.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class defines a basic property map accessor API. This
	/// is used to set arbitrary <i>key</i>-<i>value</i> pairs
	/// against the current thread.
	/// </para>
	/// </remarks>
	public sealed class ThreadContextProperties : ContextPropertiesBase {
		/// <summary>
		/// One slot is shared by all instances, so each thread sees a single property map whichever
		/// instance it goes through.
		/// </summary>
		static readonly LocalDataStoreSlot s_threadLocalSlot = System.Threading.Thread.AllocateDataSlot();

		internal ThreadContextProperties() {
		}

		/// <summary>
		/// Gets or sets the value of a property
		/// </summary>
		/// <value>
		/// The value for the property with the specified key
		/// </value>
		/// <remarks>
		/// This property map is very dynamic. The values it can
		/// hold can be changed at any point in time.
		/// </remarks>
		public override object this[string key] {
			get {
				// Reading never allocates a map. A thread that has never set a property gets null
				// for every key.
				PropertiesDictionary properties = GetProperties(false);
				if (properties != null) {
					return properties[key];
				}
				return null;
			}
			set {
				// Writing is the only path that creates the thread's map.
				GetProperties(true)[key] = value;
			}
		}

		/// <summary>
		/// Remove a property
		/// </summary>
		/// <param name="key">the key for the entry to remove</param>
		/// <remarks>
		/// Remove the value for the specified key from the context.
		/// </remarks>
		public void Remove(string key) {
			// There is nothing to remove when this thread has never stored a property.
			PropertiesDictionary	properties = GetProperties(false);
			if (properties != null) {
				properties.Remove(key);
			}
		}

		/// <summary>
		/// Clear all the context properties
		/// </summary>
		/// <remarks>
		/// Clear all the context properties
		/// </remarks>
		public void Clear() {
			PropertiesDictionary	properties = GetProperties(false);
			if (properties != null) {
                properties.Clear();
			}
		}

        /// <summary>
        /// When create is false the result may be null, and callers must check. A created map is
        /// stored in the slot so later calls on the same thread reuse it.
        /// </summary>
        internal PropertiesDictionary GetProperties(bool create) {
            PropertiesDictionary properties = (PropertiesDictionary)System.Threading.Thread.GetData(s_threadLocalSlot);
			if (properties == null) {
				if (create) {
                    properties = new PropertiesDictionary();
					System.Threading.Thread.SetData(s_threadLocalSlot, properties);
				}
			}
			return properties;
		}
	}
}
