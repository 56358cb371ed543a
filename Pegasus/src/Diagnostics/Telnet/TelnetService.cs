/*
 * Runs a TCP accept loop for telnet clients on its own thread and hands each accepted connection
 * to a new TelnetProcessor, together with the shared list of custom commands. Start creates the
 * listener and the thread, and Execute binds the socket and loops on AcceptTcpClient while
 * m_listening stays true. Stop closes the socket so the blocked accept throws and the loop ends.
 * The listener thread and Stop share m_processors and only touch it under a lock on the list
 * itself; Stop also stops every recorded session. AddCommand appends to the one list object that
 * every processor receives.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using log4net;
using Pegasus.Diagnostics;

namespace Pegasus.Diagnostics.Telnet
{
    /// <summary>
    /// Pretty simple Telnet services.  Nodes on the network can connect via
    /// Telnet and get a simple API of commands to use.
    /// </summary>
    public class TelnetService
    {
        /// <summary>
        /// Set once in a constructor; 0 lets the operating system choose a free port when the
        /// listener binds.
        /// </summary>
        private int m_connectionPort = 0;
        /// <summary>
        /// Created by Start and bound by Execute; Stop closes it and sets it to null, which is how
        /// ToString reports a stopped service.
        /// </summary>
        private TcpListener m_listenerSocket = null;
        /// <summary>
        /// Non-null means Start has already run. Start checks it to refuse a second thread, and
        /// Stop clears it so the service can be started again.
        /// </summary>
        private Thread m_listenerThread = null;

        /// <summary>
        /// Logging
        /// </summary>
        private ILog m_log = LogManager.GetLogger(typeof(TelnetService));
        
        /// <summary>
        /// Loop flag for Execute. Clearing it alone does not end the loop, because AcceptTcpClient
        /// blocks until a client arrives or the socket is closed.
        /// </summary>
        private bool m_listening = true;

        /// <summary>
        /// Custom commands that will be handed to each TelnetProcessor that is
        /// instantiated for a connecting client socket.
        /// </summary>
        private ArrayList m_customCommands = new ArrayList();

        /// <summary>
        /// Sessions started by this service, stopped with it.
        /// </summary>
        private ArrayList m_processors = new ArrayList();

        /// <summary>
        /// Basic Telnet service default connection port
        /// </summary>
        public TelnetService()
        {
            // Port 23 is the standard telnet port.
            m_connectionPort = 23;
        }

        /// <summary>
        /// Basic Telnet service with custom connection port
        /// </summary>
        /// <param name="port">The port number to listen on, traditionally 23.</param>
        public TelnetService(int port)
        {
            ParamCode.AssertRange(port, 0, 65535, "port");
            m_connectionPort = port;
        }

        /// <summary>
        /// Start the listener thread to accept client connections on the given
        /// port.
        /// </summary>
        public void Start()
        {
            if (m_listenerThread == null)
            {
                // A service stopped before accepts again.
                m_listening = true;
                // IPAddress.Any binds on every local interface.
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, m_connectionPort);
                m_listenerSocket = new TcpListener(endPoint);

                // The socket is only bound inside Execute, so an error such as a port already in
                // use is logged on the listener thread and never thrown from Start.
                m_listenerThread = new Thread(new ThreadStart(this.Execute));
                // The hash code keeps the thread names of several services apart in a debugger or
                // thread dump.
                m_listenerThread.Name = "Telnet Service Thread: " + this.GetHashCode();
                // A new Thread is a foreground thread by default, so it keeps the process running
                // until Execute returns.
                m_listenerThread.Start();
            }
            else
            {
                m_log.Warn("Start() Listener thread should already be running.");
            }
        }

        /// <summary>
        /// Attempt to stop the thread that is listening for client connections.
        /// </summary>
        public void Stop()
        {
            // ignore further client open requests
            m_listening = false;

            // stop the listener socket and thread
            m_log.Debug("Stop() Stopping the connection listener.");
            // Stop can run before Start or twice, so the null check keeps a missing listener from
            // throwing.
            if (m_listenerSocket != null)
            {
                try
                {
                    // pull the open socket
                    m_listenerSocket.Stop();
                }
                catch (SocketException se)
                {
                    m_log.Error("Stop() caught a Socket Exception trying to close TCP Listener", se);
                }
            }
            // Clearing both fields lets a later Start build a fresh listener and thread; the old
            // thread is not joined and finishes on its own once its accept call fails.
            m_listenerSocket = null;
            m_listenerThread = null;

            // end the open sessions too, their threads would keep the process alive
            lock (m_processors)
            {
                // Runs under the same lock Execute takes when adding, so the list cannot change
                // during this loop.
                foreach (TelnetProcessor processor in m_processors)
                {
                    processor.Stop();
                }
                m_processors.Clear();
            }
        }

        /// <summary>
        /// Add a custom telnet command
        /// </summary>
        /// <param name="command"></param>
        public void AddCommand(ITelnetCommand command)
        {
            // There is no duplicate check: adding the same command twice leaves two entries.
            m_customCommands.Add(command);
        }

        /// <summary>
        /// Produce a string with information about the telnet listener socket thread
        /// and connections.
        /// </summary>
        public override string ToString()
        {
            StringBuilder results = new StringBuilder();
            // For example, a new service on port 23 that has not started prints "TelnetService
            // 1234, listening: True, port: 23 Listener Socket: NULL".
            results.Append("TelnetService ").Append(this.GetHashCode())
                .Append(", listening: ").Append(m_listening)
                .Append(", port: ").Append(m_connectionPort)
                .Append(" Listener Socket: ");
            if (m_listenerSocket == null)
            {
                results.Append("NULL");
            }
            else
            {
                results.Append(m_listenerSocket);
            }

            return results.ToString();
        }

        /// <summary>
        /// Listen for client connections.  When a new client connection
        /// opens, we spin off a new thread processing parser to handle
        /// that client.  The connection is still handled in another
        /// thread so it is possible for clients to interleave commands
        /// between different telnet sessions across this service.
        /// </summary>
        private void Execute()
        {
            try
            {
                m_log.DebugFormat("Execute() Opening TCP Server Socket on port: {0}", m_connectionPort);
                // TcpListener.Start binds and begins listening. On failure the thread ends here
                // and m_listenerThread stays set, so Start keeps logging a warning until Stop
                // clears it.
                m_listenerSocket.Start();
                m_log.DebugFormat("Execute() TCP Listener opened and listening for clients on port: {0}", m_connectionPort);
            }
            catch (Exception e)
            {
                m_log.Error("Execute() General exception starting TCP Listener.", e);
                return;
            }

            try
            {
                while (m_listening)
                {
                    // Next connection request to the listener.  Dollars to donuts
                    // this statement really blocks...
                    TcpClient tcpClient=m_listenerSocket.AcceptTcpClient();
                    m_log.DebugFormat("Execute() Accepted new client connection - {0}", tcpClient);

                    // Stopped sessions are pruned only here, when a new client arrives. The loop
                    // runs from the end so RemoveAt never shifts an index still to be visited:
                    // with three sessions where index 1 has stopped, index 2 has already been
                    // checked and index 0 comes next.
                    lock (m_processors)
                    {
                        // forget the sessions that have ended since
                        for (int i = m_processors.Count - 1; i >= 0; i--)
                        {
                            if (((TelnetProcessor)m_processors[i]).Stopped)
                            {
                                m_processors.RemoveAt(i);
                            }
                        }
                        m_processors.Add(new TelnetProcessor(tcpClient, m_customCommands));
                    }
                }
            }
            catch (SocketException se)
            {
                // We arn't doing anything smart here like checking the SocketException type.
                // We are just asuming its because the Socket was closed in the
                // StopConnectionListener method call.
                m_log.WarnFormat("Execute() SocketException - we are assuming that this means the Socket has been closed by the StopConnectionListener method. {0}", 
                    se.Message);
            }
            catch (Exception e)
            {
                // Any other error also ends the loop and the thread; accepting resumes only after
                // Stop and a new Start.
                m_log.Error("Execute() General exception reading from TCP Listener.", e);
            }
        }

        /// <summary>
        /// Wait for the listener thread to complete.
        /// </summary>
        private void Join()
        {
            // Process all connection requests after listener is done
            if (m_listenerThread == null)
            {
                m_log.Warn("Join() Listener thread is null.");
                return;
            }
            // Blocks the caller until Execute returns, which happens after Stop closes the
            // listener socket or after the bind or an accept fails.
            m_listenerThread.Join();
        }
    }
}
