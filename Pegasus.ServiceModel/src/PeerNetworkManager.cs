/*
 * Joins this process to a named peer mesh and keeps a list of the member nodes, holding a direct
 * channel to each other node. Connect opens a private net.tcp host first, then the net.p2p mesh
 * channel, and then announces the node; existing members reply with a private welcome, and the
 * newcomer adds them. Broadcasts arrive through BroadcastReceiver and private calls through
 * PrivateReceiver, and both forward to the internal Received methods. A timer sends heartbeats and
 * pings members that have been silent too long; a failed channel leads to the member's removal and
 * a fault broadcast. The member dictionary is the shared state, and every access to it locks on
 * it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.PeerResolvers;
using System.ServiceModel.Channels;
using System.Runtime;
using Pegasus.Runtime.Serialization;

namespace Pegasus.ServiceModel
{
    /// <summary>
    /// Represents a node in the peer network
    /// </summary>
    public class PeerNetworkManager : IDisposable
    {
        private log4net.ILog                m_log = log4net.LogManager.GetLogger(typeof(PeerNetworkManager));
        // Connection information
        private String                      m_meshName = "DefaultMesh";
        /// <summary>
        /// Defaults in the constructor to the machine name followed by the process id. It is the
        /// key in m_members and a path segment of the private endpoint, so two nodes with the same
        /// name replace each other's entry.
        /// </summary>
        private String                      m_nodeName = String.Empty;
        /// <summary>
        /// When true, ConnectToPeerNetwork installs NodeFilterMessagesFromSelf on the peer node, so
        /// this node's own broadcasts are not delivered back to it.
        /// </summary>
        private bool                        m_ignoreSelf = true;
        /// <summary>
        /// Only serializable objects are accepted. Connect stores the tag as XML in the NodeData it
        /// broadcasts.
        /// </summary>
        private Object                      m_nodeTag;
        private IPAddress                   m_tcpAddress;
        /// <summary>
        /// Default port for the private endpoint. Port sharing lets several nodes on one machine
        /// use it, told apart by the mesh and node name in the address path.
        /// </summary>
        private int                         m_tcpPort = 8090;
        /// <summary>
        /// Milliseconds between heartbeats; it is also the timer's first due time.
        /// </summary>
        private int                         m_hartbeatInterval = 5000;
        /// <summary>
        /// Milliseconds of silence after which OnPingOutOfDateNodes pings a member.
        /// </summary>
        private int                         m_pingInterval = 6000;
        // Node members list
        private Dictionary<String, PeerNodeInfo>    m_members = new Dictionary<string, PeerNodeInfo>();
        // System timers
        private Timer                       m_hartbeatTimer;
        /// <summary>
        /// Guards OnPingOutOfDateNodes, so that overlapping timer callbacks skip the ping pass
        /// instead of running it twice.
        /// </summary>
        private Object                      m_pingLock = new Object();
        // Communication interfaces
        private ServiceHost                 m_privateHost;
        /// <summary>
        /// IsConnected, ThrowIfConnected and ThrowIfNotConnected all test this field, so assigning
        /// or clearing it is what changes the connection state.
        /// </summary>
        private IBroadcastSender            m_broadcastSender;
        // Local node info
        private NodeData                    m_nodeInfo;

        /// <summary>
        /// Send and receive timeout for both the private and the peer bindings: 15 seconds.
        /// </summary>
        private readonly TimeSpan           DEFAULT_TIMEOUT = new TimeSpan(0, 0, 15);
        /// <summary>
        /// Open and close timeout for the bindings: one minute.
        /// </summary>
        private readonly TimeSpan           DEFAULT_OPEN_CLOSE_TIMEOUT = new TimeSpan(0, 1, 0);
        private const int                   DEFAULT_MAX_MESSAGE_SIZE = 0x10000;     // Set the maximum message size to 64K
        private const int                   DEFAULT_MAX_POOL_SIZE = 0x80000;        // Set the maximum buffer pool to 512K
        /// <summary>
        /// With every reader quota at Int32.MaxValue, the effective limit on incoming messages is
        /// DEFAULT_MAX_MESSAGE_SIZE.
        /// </summary>
        private const int                   DEFAULT_READ_QUOTA = Int32.MaxValue;    // Set the maximum size of read messages


        #region Internal private types
        /// <summary>
        /// Information about a remote node in the peer network
        /// </summary>
        private class PeerNodeInfo
        {
            public String           Name;
            /// <summary>
            /// Kept so the node can be reported in events, WhoIs answers and fault broadcasts.
            /// </summary>
            public NodeData         Node;
            /// <summary>
            /// Null for this node's own entry and after DisconnetFromNode has run; otherwise it
            /// holds an open channel to that node.
            /// </summary>
            public IPrivateSender   PrivateSender;
            /// <summary>
            /// Refreshed by every broadcast or private message from the node and by a successful
            /// ping. OnPingOutOfDateNodes compares its age with the ping interval.
            /// </summary>
            public DateTime         LastMessageReceived;
        }

        #endregion


        /// <summary>
        /// Initializes a new instance of the PeerNetworkManager class
        /// </summary>
        public PeerNetworkManager()
        {
            m_log.DebugFormat("PeerNetworkManager()",
                             new object[] {});
            
            // For example, a machine named HOST running process id 1234 gives the node name
            // HOST1234.
            m_nodeName = String.Format("{0}{1}", Environment.MachineName, Process.GetCurrentProcess().Id);

            // Get the IP address of the local node
            IPAddress[] ipAddresses = Dns.GetHostAddresses(Environment.MachineName);
            // The first IPv4 address that the machine name resolves to becomes the private listen
            // address; IPv6 addresses are skipped.
            if (ipAddresses.Length > 0)
            {
                foreach (IPAddress ipAddress in ipAddresses)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)  // IPv4 address
                    {
                        m_tcpAddress = ipAddress;
                        break;
                    }
                }
            }
            // With no IPv4 address found, the node listens on loopback, which only nodes on the
            // same machine can reach.
            if (m_tcpAddress == null)
            {
                m_tcpAddress = IPAddress.Loopback;
            }
        }

        /// <summary>
        /// Gets or sets the name of the mesh
        /// </summary>
        public string MeshName
        {
            get { return m_meshName; }
            set
            {
                // Every settable option is fixed while connected, because Connect has already
                // built the endpoints and the NodeData from these values.
                ThrowIfConnected();
                m_meshName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the node
        /// </summary>
        public string NodeName
        {
            get { return m_nodeName; }
            set
            {
                ThrowIfConnected();
                m_nodeName = value;
            }
        }

        /// <summary>
        /// Gets or sets the node tag
        /// </summary>
        public object NodeTag
        {
            get { return m_nodeTag; }
            set
            {
                if (value != null)
                {
                    // The type check runs before ThrowIfConnected, so a non-serializable value
                    // fails with NotSupportedException even while connected. Assigning null clears
                    // the tag.
                    if (!value.GetType().IsSerializable)
                    {
                        throw new NotSupportedException(string.Format("Type {0} must be serializable.", value.GetType()));
                    }
                }
                ThrowIfConnected();
                m_nodeTag = value;
            }
        }

        /// <summary>
        /// Specifies the IP addressess on which the node listens for incoming private queue messages
        /// </summary>
        public IPAddress PrivateListenIPAddresses
        {
            get { return m_tcpAddress; }
            set
            {
                ThrowIfConnected();
                m_tcpAddress = value;
            }
        }

        /// <summary>
        /// Specifies the port on which the node listens for incoming private queue messages
        /// </summary>
        public int PrivateListenPort
        {
            get { return m_tcpPort; }
            set
            {
                ThrowIfConnected();
                m_tcpPort = value;
            }
        }

        /// <summary>
        /// Gets or sets the interval (in milliseconds) to send broadcast hartbeat messages 
        /// </summary>
        public int HartbeatInterval
        {
            get { return m_hartbeatInterval; }
            set
            {
                ThrowIfConnected();
                if (value < 100)
                {
                    throw new ArgumentException("The hardbeat interval must be at least 100 milliseconds");
                }
                m_hartbeatInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets the interval (in milliseconds) to ping nodes when we no longer recieve messages from them
        /// </summary>
        public int PingInteralval
        {
            get { return m_pingInterval; }
            set
            {
                ThrowIfConnected();
                if (value < 500)
                {
                    throw new ArgumentException("The ping interval must be at least 500 milliseconds");
                }
                m_pingInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag to ignore messages sent from this node.  Default = true
        /// </summary>
        public bool IgnoreMessagesFromSelf
        {
            get { return m_ignoreSelf; }
            set
            {
                ThrowIfConnected();
                m_ignoreSelf = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the node is connected to the peer network
        /// </summary>
        public bool IsConnected
        {
            get { return (m_broadcastSender != null); }
        }

        /// <summary>
        /// Determine if the peer network is support on this computer
        /// </summary>
        public static bool IsPeerNetworkingAvailable
        {
            get { return (NetPeerTcpBinding.IsPnrpAvailable); }
        }

        #region Public events
        // Connect
        public event EventHandler OnConnected;
        // OnDisconnected
        public event EventHandler<EventArgsDisconnect> OnDisconnected;
        // NodeEnter
        public event EventHandler<EventArgsNodeInfo> OnNodeEnter;
        // NodeExit
        public event EventHandler<EventArgsNodeInfo> OnNodeExit;
        // OnBroadcastMessageReceived
        public event EventHandler<EventArgsMessage> OnBroadcastMessageReceived;
        // OnPrivateMessageReceived
        public event EventHandler<EventArgsMessage> OnPrivateMessageReceived;
        #endregion

        #region IDispose
        /// <summary>
        /// Dispose of the unmanaged resources associated with his instance of the <see cref="PeerNetworkManager"/>.
        /// </summary>
        public void Dispose()
        {
            // Disconnects only when connected, so Dispose can be called more than once or before
            // Connect. It raises OnDisconnected with faulted set to false.
            if (IsConnected)
            {
                Disconnet(false);
            }
        }
        #endregion

        #region Connection Methods
        /// <summary>
        /// Connect to the peer network with the specified information
        /// </summary>
        public void Connect()
        {
            ThrowIfConnected();
            // The NodeData built here describes this node in the enter, exit, welcome and WhoIs
            // messages until Disconnet clears it.
            m_nodeInfo = new NodeData();
            m_nodeInfo.Name = m_nodeName;
            m_nodeInfo.MachineName = Environment.MachineName;
            m_nodeInfo.IPAddress = new IPAddress(m_tcpAddress.GetAddressBytes());   // Mono cannot serialize its loopback instance
            m_nodeInfo.Port = m_tcpPort;
            if (m_nodeTag != null)
            {
                m_nodeInfo.Tag = SerializationHelper.ObjectToXml(m_nodeTag);
            }

            // Connect to the private network
            ConnectToPrivateNetwork();

            // Connect to the public (peer) network
            try
            {
                ConnectToPeerNetwork();
            }
            catch
            {   // Release the private port and the peer channel, so that Connect can be tried again
                m_privateHost.Abort();
                m_privateHost = null;
                if (m_broadcastSender != null)
                {
                    m_broadcastSender.Abort();
                    m_broadcastSender = null;
                }
                throw;
            }

            // Add self to members list and send enter broadcast
            AddNodeToMembers(m_nodeInfo);
            // Sent only after both hosts are open. Every member that receives it opens a channel
            // back to the private endpoint and sends a welcome, which is how this node learns the
            // existing members.
            m_broadcastSender.SendNodeEnter(m_nodeInfo);
            // Due time and period are both the heartbeat interval, so the first heartbeat goes out
            // one interval after connecting: 5000 ms with the default.
            m_hartbeatTimer = new Timer(new TimerCallback(OnHartbeatTimer), null, m_hartbeatInterval, m_hartbeatInterval);
            
            if (OnConnected != null)
            {
                OnConnected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Disconnect from the peer network
        /// </summary>
        public void Disconnet()
        {
            // Unlike Dispose, this throws when the node is not connected. The shutdown itself is
            // done by the private Disconnet, with faulted set to false.
            ThrowIfNotConnected();

            // Send node exit broadcast and disconnect from centrol mesh       
            Disconnet(false);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the remote nodes currenty in the peer network
        /// </summary>
        /// <returns></returns>
        public NodeInfo[] GetMemberNodes()
        {
            ThrowIfNotConnected();
            // The result includes this node's own entry, which Connect added. Each NodeInfo is
            // built while the lock is held, so the array is a consistent snapshot of the members.
            NodeInfo[] memberNodes = null;
            try
            {
                Monitor.Enter(m_members);

                int idx = 0;
                memberNodes = new NodeInfo[m_members.Count];
                foreach (PeerNodeInfo pni in m_members.Values)
                {
                    memberNodes[idx] = new NodeInfo(pni.Node);
                    idx++;
                }
            }
            finally
            {
                Monitor.Exit(m_members);
            }
            return (memberNodes);
        }

        /// <summary>
        /// Broadcasts a message to all of the members in the peer network
        /// </summary>
        /// <param name="message"></param>
        public void SendBroadcastMessage(Object message)
        {
            ThrowIfNotConnected();
            m_broadcastSender.SendBroadcastMessage(m_nodeName, message);
        }

        /// <summary>
        /// Sends a message to single member in the network
        /// </summary>
        /// <param name="name"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public object SendPrivateMessage(string name, Object message)
        {
            ThrowIfNotConnected();
            // Lookup is by node name, which may be this node's own name.
            PeerNodeInfo node = GetMemberNode(name);
            if (node != null)
            {
                // A message addressed to this node is handled locally by ReceivedPrivateMessage:
                // it raises OnPrivateMessageReceived without a network call and returns null.
                if (m_nodeName == node.Name)
                {
                    return (ReceivedPrivateMessage(m_nodeName, message));
                }
                else
                {
                    try
                    {
                        return (node.PrivateSender.SendPrivateMessage(m_nodeName, message));
                    }
                    catch (Exception e) when ((e is TimeoutException) || (e is System.IO.IOException) || ((e is CommunicationException) && !(e is FaultException)))
                    {   // Mono never raises Faulted, so a failed send marks the node as failed (on Mono an IOException when its process died)
                        // FaultException is excluded because it comes back from a remote service
                        // that is still reachable. For the other errors, the node is dropped and
                        // its fault is broadcast, and the original exception still reaches the
                        // caller.
                        PrivateSender_Faulted(node.PrivateSender, EventArgs.Empty);
                        throw;
                    }
                }
            }
            else
            {
                // An unknown name is reported as a CommunicationException, the same type a failed
                // send can raise.
                throw new CommunicationException(string.Format("Unable to find node '{0}' in the list of nodes", name));
            }
        }
        #endregion

        #region Message received methods
        internal void ReceivedBroadcastMessage(string sender, object message)
        {
            // Subscribers run on the thread that delivered the broadcast, before the sender's
            // last-message time is refreshed.
            if (OnBroadcastMessageReceived != null)
            {
                OnBroadcastMessageReceived(this, new EventArgsMessage(sender, message));
            }
            UpdateSendersTime(sender);
        }

        internal void ReceivedBroadcastNodeEnter(NodeData nodeData)
        {
            // If this node just entered ignore it
            if (nodeData.Name == m_nodeName) return;

            try
            {
                // Add this node to members and send "welcome" message from this node
                PeerNodeInfo node = AddNodeToMembers(nodeData);
                // AddNodeToMembers opens the channel to the newcomer. The welcome then tells the
                // newcomer about this node, and the newcomer adds it through
                // ReceivedPrivateWelcome.
                node.PrivateSender.SendWelcome(m_nodeName, m_nodeInfo);
            }
            catch (TimeoutException)
            {
                // If opening the channel failed, the node was never added, so this removal affects
                // only an entry already held under that name. If the welcome failed, this removal
                // drops the new entry.
                RemoveNodeFromMembers(nodeData);
            }
            catch (CommunicationException)
            {
                RemoveNodeFromMembers(nodeData);
            }
        }

        internal void ReceivedBroadcastNodeExit(NodeData nodeData)
        {
            // If this node just exited ignore it
            if (nodeData.Name == m_nodeName) return;

            RemoveNodeFromMembers(nodeData);
        }

        internal void ReceivedBroadcastNodeWhoIs(string sender, string nodeName)
        {
            PeerNodeInfo node = GetMemberNode(sender);
            PeerNodeInfo askedNode = GetMemberNode(nodeName);
            // Every member that knows both the asker and the asked node answers, so the asker may
            // get several answers. A WhoIs sent by this node itself gets no answer from here.
            if ((node != null) && (askedNode != null) && (node.Name != m_nodeName))
            {
                UpdateSendersTime(sender);
                try
                {
                    node.PrivateSender.SendWhoIsAnswer(m_nodeName, askedNode.Node);
                }
                catch (TimeoutException)
                {   // Ignore timeouts
                }
                catch (CommunicationException)
                {
                    // Any other communication failure treats the asker's channel as faulted: the
                    // asker is dropped and its fault is broadcast.
                    PrivateSender_Faulted(node.PrivateSender, EventArgs.Empty);
                }
            }
        }

        internal void ReceivedBroadcastNodeFault(string sender, NodeData nodeData)
        {
            if (nodeData.Name == m_nodeName)    // If there is a fault with our node then try to gracefully disconnect, but do it as a fault
            {
                // Runs on the thread that delivered the broadcast and raises OnDisconnected with
                // faulted set to true.
                Disconnet(true);
            }
            else
            {
                RemoveNodeFromMembers(nodeData);
            }
        }

        internal void ReceivedBroadcastHartbeat(string sender)
        {
            // Determine if the sender is defined in the members table
            bool memberExists = false;
            try
            {
                Monitor.Enter(m_members);
                memberExists = m_members.ContainsKey(sender);
            }
            finally
            {
                Monitor.Exit(m_members);
            }
            // Update the last send time for a member or request information about the node
            if (memberExists)
            {
                // A known sender only has its last-message time refreshed. An unknown one triggers
                // a WhoIs broadcast naming it; members that know that node answer privately, and
                // ReceivedPrivateWhoIsAnswer adds it.
                UpdateSendersTime(sender);
            }
            else
            {
                if (m_broadcastSender != null)  // We may be disconnecting
                {
                    m_broadcastSender.SendNodeWhoIs(m_nodeName, sender);
                }
            }
        }

        internal object ReceivedPrivateMessage(string sender, object message)
        {
            if (OnPrivateMessageReceived != null)
            {
                OnPrivateMessageReceived(this, new EventArgsMessage(sender, message));
            }
            UpdateSendersTime(sender);
            // Handlers cannot supply a reply, so every private message returns null to its sender.
            return (null);
        }

        internal void ReceivedPrivateWelcome(string sender, NodeData nodeData)
        {
            // Only an unknown member is added. A welcome from a node already in the list just
            // refreshes its time.
            if (GetMemberNode(nodeData.Name) == null)
            {
                AddNodeToMembers(nodeData);
            }
            UpdateSendersTime(sender);
        }

        internal void ReceivedPrivateWhoIsAnswer(string sender, NodeData nodeData)
        {
            // This check runs outside AddNodeToMembers' lock, so two answers can both pass it. The
            // second then replaces the first entry, closes that entry's channel and raises no
            // second OnNodeEnter.
            PeerNodeInfo node = GetMemberNode(nodeData.Name);
            if (node == null)
            {
                AddNodeToMembers(nodeData);
            }
        }
        #endregion


        #region Private Methods
        #region Hartbeat timer methods
        private void OnHartbeatTimer(object state)
        {
            // Uses a local copy because Disconnet may null the field on another thread while this
            // callback runs.
            IBroadcastSender broadcastSender = m_broadcastSender;
            // A callback queued before Disconnet disposed the timer can still run, and these
            // checks make it return at once.
            if ((m_hartbeatTimer == null) || (broadcastSender == null))
            {
                return; // We are disconnecting
            }
            try
            {
                broadcastSender.SendHartbeat(m_nodeName);

                // Pings run on the timer thread after each heartbeat. With the defaults (5000 ms
                // ticks, 6000 ms ping interval), a member silent for more than 6 seconds is pinged
                // on the next tick.
                OnPingOutOfDateNodes();
            }
            catch (Exception e) when ((e is CommunicationException) || (e is TimeoutException) || (e is ObjectDisposedException))
            {   // Disconnet closed the peer channel meanwhile, or a send failed: nothing may escape the timer's thread
            }
        }

        /// <summary>
        /// Pings every member other than this node that has been silent longer than the ping
        /// interval, and drops those that fail or answer false.
        /// </summary>
        private void OnPingOutOfDateNodes()
        {
            // Only allow one invokation of this code at a time
            if (Monitor.TryEnter(m_pingLock) == true)
            {
                try
                {
                    PeerNodeInfo[] listOfNodes;
                    try
                    {
                        // Obtain a copy of the current members so we don't hold the lock too long
                        Monitor.Enter(m_members);
                        listOfNodes = new PeerNodeInfo[m_members.Count];
                        m_members.Values.CopyTo(listOfNodes, 0);
                    }
                    finally
                    {
                        Monitor.Exit(m_members);
                    }
                    // Determine if we have a node out of date
                    TimeSpan maxIdle = TimeSpan.FromMilliseconds(m_pingInterval);
                    foreach (PeerNodeInfo pni in listOfNodes)
                    {
                        // This node's own entry is skipped by name, since it has no private
                        // channel.
                        if ((pni.Name != m_nodeName) && (DateTime.Now - pni.LastMessageReceived) > maxIdle)
                        {
                            try
                            {
                                // Ping returns the remote node's IsConnected, so a node that is
                                // disconnecting answers false.
                                if (pni.PrivateSender.Ping(m_nodeName))
                                {
                                    pni.LastMessageReceived = DateTime.Now; // We received a response to ping so assume it is OK so far.
                                }
                                else    // Invalid response
                                {
                                    // PrivateSender_Faulted removes the node and broadcasts its
                                    // fault to the mesh.
                                    PrivateSender_Faulted(pni.PrivateSender, EventArgs.Empty);
                                }
                            }
                            catch
                            {   // Mono never raises Faulted, so a failed ping marks the node as failed
                                PrivateSender_Faulted(pni.PrivateSender, EventArgs.Empty);
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(m_pingLock);
                }
            }
        }
        #endregion

        #region Connection methods
        /// <summary>
        /// Opens the endpoint that other nodes use to reach this node. The address built here must
        /// match the one ConnectToNode builds from this node's NodeData.
        /// </summary>
        private void ConnectToPrivateNetwork()
        {
            // Create the private network interface binding
            NetTcpBinding nb = new NetTcpBinding();
            nb.OpenTimeout = DEFAULT_OPEN_CLOSE_TIMEOUT;
            nb.CloseTimeout = DEFAULT_OPEN_CLOSE_TIMEOUT;
            nb.SendTimeout = DEFAULT_TIMEOUT;
            nb.ReceiveTimeout = DEFAULT_TIMEOUT;
            nb.MaxReceivedMessageSize = DEFAULT_MAX_MESSAGE_SIZE;
            nb.MaxBufferPoolSize = DEFAULT_MAX_POOL_SIZE;
            nb.ReaderQuotas.MaxDepth = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxStringContentLength = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxArrayLength = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxBytesPerRead = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxNameTableCharCount = DEFAULT_READ_QUOTA;
            nb.Security.Mode = SecurityMode.None;
            nb.PortSharingEnabled = true;   // Let the OS route messages to the proper port!

            // Setup the local node for receiving messages from other nodes
            string privateAddress = string.Format("net.tcp://{0}:{1}/{2}/{3}", m_tcpAddress.ToString(), m_tcpPort, m_meshName, m_nodeName);
            m_privateHost = new ServiceHost(new PrivateReceiver(this));
            m_privateHost.AddServiceEndpoint(typeof(IPrivate), nb, privateAddress);
            // If Open fails, the exception propagates out of Connect before the peer channel is
            // created.
            m_privateHost.Open();
            System.Transactions.Transaction.Current = null;    // Mono's NetTcp binding leaves its own transaction scope on this thread
        }

        /// <summary>
        /// Joins the mesh named by m_meshName, with BroadcastReceiver as the callback for incoming
        /// broadcasts. The same channel object is also used to send.
        /// </summary>
        private void ConnectToPeerNetwork()
        {
            // Create interface for receiving peer broadcasts
            InstanceContext ic = new InstanceContext(new BroadcastReceiver(this));

            // Create peer network interface binding
            NetPeerTcpBinding nb = new NetPeerTcpBinding();
            nb.Port = 0;    // Allow the operating system to assign the port!
            nb.OpenTimeout = DEFAULT_OPEN_CLOSE_TIMEOUT;
            nb.CloseTimeout = DEFAULT_OPEN_CLOSE_TIMEOUT;
            nb.SendTimeout = DEFAULT_TIMEOUT;
            nb.ReceiveTimeout = DEFAULT_TIMEOUT;
            nb.MaxReceivedMessageSize = DEFAULT_MAX_MESSAGE_SIZE;
            nb.MaxBufferPoolSize = DEFAULT_MAX_POOL_SIZE;
            nb.ReaderQuotas.MaxDepth = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxStringContentLength = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxArrayLength = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxBytesPerRead = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxNameTableCharCount = DEFAULT_READ_QUOTA;
            nb.Security.Mode = SecurityMode.None;
            nb.Resolver.Mode = PeerResolverMode.Auto;

            // Create the service endpoint
            ServiceEndpoint se = new ServiceEndpoint(ContractDescription.GetContract(typeof(IBroadcast)));
            se.Address = new EndpointAddress(string.Format("net.p2p://{0}", m_meshName));
            se.Binding = nb;

            // Create the Broadcast sender channel
            DuplexChannelFactory<IBroadcastSender> dcf = new DuplexChannelFactory<IBroadcastSender>(ic, se);

            // Create a channel factory to use for sending peer broadcast messages
            m_broadcastSender = dcf.CreateChannel();
            if (m_ignoreSelf)
            {
                PeerNode node = m_broadcastSender.GetProperty<PeerNode>();
                node.MessagePropagationFilter = new NodeFilterMessagesFromSelf();
            }

            // Register our node in the peer mesh
            m_broadcastSender.Open(TimeSpan.FromMinutes(2));
        }

        /// <summary>
        /// Opens a channel to another node's private endpoint, using the same binding settings as
        /// ConnectToPrivateNetwork so that both ends agree.
        /// </summary>
        private IPrivateSender ConnectToNode(NodeData nodeInfo)
        {
            // Create  the private message interface binding
            NetTcpBinding nb = new NetTcpBinding();
            nb.OpenTimeout = DEFAULT_OPEN_CLOSE_TIMEOUT;         // Maximum time to open
            nb.CloseTimeout = DEFAULT_OPEN_CLOSE_TIMEOUT;        // Maximum time to close
            nb.SendTimeout = DEFAULT_TIMEOUT;                    // How long to wait to send before timing out
            nb.ReceiveTimeout = DEFAULT_TIMEOUT;                 // How long to wait for responses before timing out
            nb.MaxReceivedMessageSize = DEFAULT_MAX_MESSAGE_SIZE;// Maximum size that messages can be
            nb.MaxBufferPoolSize = DEFAULT_MAX_POOL_SIZE;        // Size of the wcf connection buffer pool
            nb.ReaderQuotas.MaxDepth = DEFAULT_READ_QUOTA;       // Maximum depth of a read message
            nb.ReaderQuotas.MaxStringContentLength = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxArrayLength = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxBytesPerRead = DEFAULT_READ_QUOTA;
            nb.ReaderQuotas.MaxNameTableCharCount = DEFAULT_READ_QUOTA;
            nb.Security.Mode = SecurityMode.None;
            nb.PortSharingEnabled = true;   // Let the OS route messages to the proper port!

            // Create endpoint address for the remote node
            string privateAddress = string.Format("net.tcp://{0}:{1}/{2}/{3}", nodeInfo.IPAddress.ToString(), nodeInfo.Port, m_meshName, nodeInfo.Name);
            // The mesh segment is this node's own mesh name; the rest of the path mirrors the
            // address ConnectToPrivateNetwork builds.
            EndpointAddress ea = new EndpointAddress(privateAddress);

            // Connect to the remote node
            IPrivateSender privateSender = ChannelFactory<IPrivateSender>.CreateChannel(nb, ea);
            // A faulted channel is routed to PrivateSender_Faulted, which finds its member by
            // reference.
            privateSender.Faulted += new EventHandler(PrivateSender_Faulted);
            privateSender.Open();   // Open now: two threads opening it on first use fail on Mono
            System.Transactions.Transaction.Current = null;    // Mono's NetTcp binding leaves its own transaction scope on this thread

            // The caller stores the channel in the member entry; DisconnetFromNode later closes
            // it.
            return (privateSender);
        }
        #endregion

        /// <summary>
        /// Stops new work first: the timer, then the private host, then the mesh after announcing
        /// the exit, and finally the member channels. It serves Dispose, the public Disconnet, and
        /// a fault report about this node.
        /// </summary>
        private void Disconnet(bool faulted)
        {
            m_log.DebugFormat("Disconnet( faulted = {0} )",
                             faulted);

            if (m_hartbeatTimer != null)
            {
                m_log.Debug("Disconnet: Dispose of the hartbeat timer.");
                m_hartbeatTimer.Dispose();
                m_hartbeatTimer = null;
            }

            if (m_privateHost != null)
            {
                m_log.Debug("Disconnet: Close the private message host interface.");
                m_privateHost.Close();
                m_privateHost = null;
            }

            // Disconnect from the peer network
            if (m_broadcastSender != null)
            {
                m_log.Debug("Disconnet: Close the broadcast message interface.");
                // The exit is sent while the channel is still open; members that receive it remove
                // this node.
                m_broadcastSender.SendNodeExit(m_nodeInfo);

                m_broadcastSender.Abort();  // Close never completes on Mono; the exit is already sent
                m_broadcastSender = null;
            }

            // Wipe out the local node information
            m_nodeInfo = null;

            // Shutting down, so disconnect from all nodes
            try
            {
                // This node's own entry has no channel. DisconnetFromNode skips the close for it
                // but still clears the field.
                Monitor.Enter(m_members);
                foreach (PeerNodeInfo pni in m_members.Values)
                {
                    m_log.DebugFormat("Disconnet: Disconnect private interface from node {0}", pni.Name);
                    DisconnetFromNode(pni);
                }
                m_members.Clear();
            }
            finally
            {
                Monitor.Exit(m_members);
            }

            if (OnDisconnected != null)
            {
                // Raised after all state is cleared, so handlers see IsConnected as false and can
                // call Connect again.
                OnDisconnected(this, new EventArgsDisconnect(faulted));
            }
        }

        /// <summary>
        /// Closes a member's channel, aborting it instead when closing fails, and always leaves
        /// PrivateSender null. The caller is responsible for removing the entry.
        /// </summary>
        private void DisconnetFromNode(PeerNodeInfo nodeInfo)
        {
            try
            {
                if (nodeInfo.PrivateSender != null)
                {
                    nodeInfo.PrivateSender.Close();
                }
            }
            catch (Exception e) when ((e is CommunicationException) || (e is System.IO.IOException) || (e is TimeoutException))
            {   // This typically occurs when the node is already disconnected (on Mono an IOException when its process died) or no longer answers (a timeout).  Since we are trying to disconnect (close the interface), abort it and swallow the exception.
                nodeInfo.PrivateSender.Abort();
            }
            finally
            {
                nodeInfo.PrivateSender = null;
            }
        }

        /// <summary>
        /// Builds the entry, opening a channel unless the node is this one. The channel is opened
        /// outside the lock because opening can block for up to the one-minute open timeout.
        /// </summary>
        private PeerNodeInfo AddNodeToMembers(NodeData nodeData)
        {
            PeerNodeInfo nodeInfo = new PeerNodeInfo();
            nodeInfo.Name = nodeData.Name;
            nodeInfo.Node = nodeData;
            // A new member starts as freshly heard from, so it is not pinged before the ping
            // interval has passed.
            nodeInfo.LastMessageReceived = DateTime.Now;
            if (m_nodeName != nodeData.Name)
            {
                nodeInfo.PrivateSender = ConnectToNode(nodeData);
            }

            PeerNodeInfo oldNodeInfo;
            try
            {
                Monitor.Enter(m_members);
                // Add node to members (a node that enters again under its name replaces its old entry)
                m_members.TryGetValue(nodeInfo.Name, out oldNodeInfo);
                m_members[nodeInfo.Name] = nodeInfo;
            }
            finally
            {
                Monitor.Exit(m_members);
            }
            // The replaced entry's channel is closed after the lock is released.
            if (oldNodeInfo != null)
            {
                DisconnetFromNode(oldNodeInfo);
            }

            // OnNodeEnter fires only for a name not already present, including this node's own
            // entry when Connect adds it.
            if ((OnNodeEnter != null) && (oldNodeInfo == null))
            {
                OnNodeEnter(this, new EventArgsNodeInfo(nodeData));
            }

            return (nodeInfo);
        }

        /// <summary>
        /// Removes a member by name, closing its channel under the lock; unknown names are ignored.
        /// </summary>
        private void RemoveNodeFromMembers(NodeData nodeData)
        {
            // Remove node from members
            string nodeName = nodeData.Name;
            bool removed = false;
            try
            {
                Monitor.Enter(m_members);
                if (m_members.ContainsKey(nodeName))
                {
                    DisconnetFromNode(m_members[nodeName]);
                    removed = m_members.Remove(nodeName);
                }
            }
            finally
            {
                Monitor.Exit(m_members);
            }

            if ((OnNodeExit != null) && removed)    // Once: the nodes that saw it die each broadcast the fault
            {
                OnNodeExit(this, new EventArgsNodeInfo(nodeData));
            }
        }

        /// <summary>
        /// Handles both the channel's Faulted event and explicit calls after failed sends or pings.
        /// The member is found by comparing channel references.
        /// </summary>
        private void PrivateSender_Faulted(object sender, EventArgs args)
        {
            PeerNodeInfo faultedNode = null;
            try
            {
                Monitor.Enter(m_members);
                foreach (PeerNodeInfo nodeInfo in m_members.Values)
                {
                    if ((nodeInfo.PrivateSender != null) && (nodeInfo.PrivateSender == sender))
                    {
                        faultedNode = nodeInfo;
                        break;
                    }
                }
            }
           finally
            {
                Monitor.Exit(m_members);
            }

            // If the channel belongs to no member, for example because it was already removed,
            // nothing is removed or broadcast again.
            if (faultedNode != null)
            {
                RemoveNodeFromMembers(faultedNode.Node);
                IBroadcastSender broadcastSender = m_broadcastSender;
                if (broadcastSender != null)    // We may be disconnecting
                {
                    // The fault broadcast makes other members drop the node too. If the faulted
                    // node is still alive, it receives this broadcast and disconnects itself
                    // through ReceivedBroadcastNodeFault.
                    broadcastSender.SendNodeFault(m_nodeName, faultedNode.Node);
                }
            }
        }

        /// <summary>
        /// Returns the entry for a name, or null. The entry is shared, so callers change fields
        /// such as LastMessageReceived after the lock is released.
        /// </summary>
        private PeerNodeInfo GetMemberNode(string name)
        {
            try
            {
                Monitor.Enter(m_members);
                if (m_members.ContainsKey(name))
                {
                    return (m_members[name]);
                }
                else
                {
                    return (null);
                }
            }
            finally
            {
                Monitor.Exit(m_members);
            }
        }

        /// <summary>
        /// Unknown senders are ignored, so a message from a non-member never adds it.
        /// </summary>
        private void UpdateSendersTime(string sender)
        {
            PeerNodeInfo nodeInfo = GetMemberNode(sender);
            if (nodeInfo != null)
            {
                nodeInfo.LastMessageReceived = DateTime.Now;
            }
        }

        /// <summary>
        /// ArgumentException is used for both connection-state errors.
        /// </summary>
        private void ThrowIfConnected()
        {
            if (m_broadcastSender != null)
            {
                throw new ArgumentException("The operation could not be completed because you are connected to the network.  This operation is only valid when disconnected from the network.");
            }
        }

        private void ThrowIfNotConnected()
        {
            if (m_broadcastSender == null)
            {
                throw new ArgumentException("The operation can not be preformed because you are not connect to the network. This operation is only valid when connected to the network.");
            }
        }
        #endregion
    }

    #region Event Classes
    /// <summary>
    /// Provides information about the NodeEnter/NodeExit events
    /// </summary>
    public class EventArgsNodeInfo : EventArgs
    {
        NodeInfo m_nodeInfo;

        /// <summary>
        /// Builds the NodeInfo once per event, which deserializes the node's tag again.
        /// </summary>
        internal EventArgsNodeInfo(NodeData nodeData)
        {
            m_nodeInfo = new NodeInfo(nodeData);
        }

        /// <summary>
        /// Gets information about the node associated with this instance of the EventArgsNodeInfo class
        /// </summary>
        public NodeInfo Node
        {
            get { return (m_nodeInfo); }
        }
    }

    /// <summary>
    /// Provides information about the OnDisconnected event
    /// </summary>
    public class EventArgsDisconnect : EventArgs
    {
        bool    m_fault;

        /// <summary>
        /// True only when the disconnect came from a fault broadcast about this node.
        /// </summary>
        internal EventArgsDisconnect(bool fault)
        {
            m_fault = fault;
        }

        /// <summary>
        /// Gets a value indicating wether the node was disconnected because of a fault
        /// </summary>
        public bool DisconnectedBecauseOfFault
        {
            get { return (m_fault); }
        }
    }
    #endregion
}
