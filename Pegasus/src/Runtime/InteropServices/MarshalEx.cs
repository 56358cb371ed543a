using System;

namespace Pegasus.Runtime.InteropServices
{
    /// <summary>
    /// Helpers for interop marshalling.
    /// </summary>
    public static class MarshalEx
    {
        /// <summary>
        /// Gets the GUID that the type's [Guid] attribute gives it.
        /// </summary>
        /// <param name="type">The COM interface or class.</param>
        /// <returns>The GUID of the type.</returns>
        public static Guid GetGuid(Type type)
        {
            return type.GUID;
        }
    }
}
