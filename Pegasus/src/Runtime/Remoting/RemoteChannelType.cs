using System;

namespace Pegasus.Runtime.Remoting
{
    /// <summary>
    /// The communication channel protocols a remoting server or client can use.
    /// </summary>
    public enum RemoteChannelType
    {
        /// <summary>TCP channel.</summary>
        Tcp,
        /// <summary>HTTP channel.</summary>
        Http,
        /// <summary>IPC (named pipe) channel.</summary>
        Ipc,
    }
}
