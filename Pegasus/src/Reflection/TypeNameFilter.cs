using System;

namespace Pegasus.Reflection
{
    /// <summary>
    /// Selects the parts of the assembly name that TypeName.GetFullyQualifiedTypeName writes.
    /// </summary>
    [Flags]
    public enum TypeNameFilter
    {
        /// <summary>Leave the version out.</summary>
        ExcludeVersion = 0x01,
        /// <summary>Write the version as 0.0.0.0.</summary>
        UseEmptyVersion = 0x02,
        /// <summary>Leave the culture out.</summary>
        ExcludeCulture = 0x04,
        /// <summary>Write the culture as neutral.</summary>
        UseNeutralCulture = 0x08,
        /// <summary>Write the invariant culture.</summary>
        UseInvariantCulture = 0x10,
        /// <summary>Leave the public key token out.</summary>
        ExcludePublicKeyToken = 0x20,
    }
}
