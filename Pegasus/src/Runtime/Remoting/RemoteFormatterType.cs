using System;

namespace Pegasus.Runtime.Remoting
{
    /// <summary>
    /// The formatters that can write the messages carried over a remoting channel.
    /// </summary>
    public enum RemoteFormatterType
    {
        /// <summary>The .Net binary formatter.</summary>
        Binary,
        /// <summary>The .Net SOAP formatter.</summary>
        Soap,
        /// <summary>The Pegasus XmlFormatter2, carrying each message as a PegasusMethodCall.</summary>
        PegasusXml,
    }
}
