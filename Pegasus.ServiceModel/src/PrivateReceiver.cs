/*
 * Serves the point-to-point calls that other nodes make to this node's private net.tcp endpoint,
 * which PeerNetworkManager.ConnectToPrivateNetwork hosts with a single shared instance. Each
 * operation logs its arguments and forwards them to the manager. The calls are plain messages, the
 * welcome a member sends after seeing this node enter, and the answer to a WhoIs broadcast.
 */
using System;
using System.ServiceModel;

namespace Pegasus.ServiceModel
{
    /// <summary>
    /// Implements private message processing.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class PrivateReceiver : IPrivate
    {
        private PeerNetworkManager      m_peerNetManager;
        private log4net.ILog            m_log = log4net.LogManager.GetLogger(typeof(PrivateReceiver));

        /// <summary>
        /// Initializes a new instance of the PrivateReceiver class
        /// </summary>
        public PrivateReceiver(PeerNetworkManager peerNetManager)
        {
            m_log.DebugFormat("PrivateReceiver( peerNetManager = {0} )",
                             peerNetManager);
            m_peerNetManager = peerNetManager;
        }

        #region Receive private messages
        public bool Ping(string sender)
        {
            m_log.DebugFormat("Ping( sender = {0} )",
                             sender);

            // The answer is whether this node still holds its peer channel. A node that is
            // disconnecting answers false, which the pinging node treats as a fault, so it drops
            // this node.
            return(m_peerNetManager.IsConnected);
        }

        public object SendPrivateMessage(string sender, object message)
        {
            m_log.DebugFormat("SendPrivateMessage( sender = {0}, message = {1} )",
                             sender, message);
            // The manager's ReceivedPrivateMessage always returns null, so callers of
            // SendPrivateMessage get null back.
            return(m_peerNetManager.ReceivedPrivateMessage(sender, message));
        }

        public void SendWelcome(string sender, NodeData nodeData)
        {
            m_log.DebugFormat("SendWelcome( sender = {0}, nodeData.Name = {1} )",
                            sender, nodeData.Name);
            m_peerNetManager.ReceivedPrivateWelcome(sender, nodeData);
        }

        public void SendWhoIsAnswer(string sender, NodeData nodeData)
        {
            m_log.DebugFormat("SendWhoIsAnswer( sender = {0}, nodeData.Name = {1} )",
                            sender, nodeData.Name);
            m_peerNetManager.ReceivedPrivateWhoIsAnswer(sender, nodeData);
        }
        #endregion
    }
}
