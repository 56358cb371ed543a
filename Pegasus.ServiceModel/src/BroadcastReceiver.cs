/*
 * Receives the calls that arrive over the peer mesh channel and hands each one to the
 * PeerNetworkManager that created it. PeerNetworkManager.ConnectToPeerNetwork wraps one instance
 * in the InstanceContext of its duplex channel factory, so every broadcast operation delivered to
 * this node lands here. Each method only logs its arguments and forwards them unchanged to the
 * matching Received method. All member-list logic lives in the manager.
 */
using System;
using System.ServiceModel;

namespace Pegasus.ServiceModel
{
    /// <summary>
    /// Implements the broadcast message processing
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class BroadcastReceiver : IBroadcast
    {
        private log4net.ILog                m_log = log4net.LogManager.GetLogger(typeof(BroadcastReceiver));
        /// <summary>
        /// Set once in the constructor, which runs before the peer channel is created and opened.
        /// </summary>
        private PeerNetworkManager          m_peerNetManager;

        /// <summary>
        /// Initializes a new instance of the BroadcastReceiver class
        /// </summary>
        /// <param name="peerNetManager"></param>
        public BroadcastReceiver(PeerNetworkManager peerNetManager)
        {
            m_log.DebugFormat("BroadcastReceiver( peerNetManager = {0} )",
                             peerNetManager);
            m_peerNetManager = peerNetManager;
        }

        #region Receive broadcast messages
        /// <summary>
        /// Despite the Send prefix, these methods are the receiving side: the names are the
        /// IBroadcast operations that a sending node invokes on the mesh.
        /// </summary>
        public void SendBroadcastMessage(string sender, object message)
        {
            m_log.DebugFormat("BroadcastReceiver:SendBroadcastMessage( sender = {0}, message = {1} )",
                             sender, message);
            m_peerNetManager.ReceivedBroadcastMessage(sender, message);
        }

        public void SendNodeEnter(NodeData nodeInfo)
        {
            m_log.DebugFormat("BroadcastReceiver:SendNodeEnter( nodeInfo = {0} {1} {2} {3} )",
                             nodeInfo.Name, nodeInfo.MachineName,
                             nodeInfo.IPAddress, nodeInfo.Port);
            m_peerNetManager.ReceivedBroadcastNodeEnter(nodeInfo);
        }

        public void SendNodeExit(NodeData nodeInfo)
        {
            m_log.DebugFormat("BroadcastReceiver:SendNodeExit( nodeInfo = {0} {1} {2} {3} )",
                             nodeInfo.Name, nodeInfo.MachineName,
                             nodeInfo.IPAddress, nodeInfo.Port);
            m_peerNetManager.ReceivedBroadcastNodeExit(nodeInfo);
        }

        public void SendNodeWhoIs(string sender, string nodeName)
        {
            m_log.DebugFormat("BroadcastReceiver:SendNodeWhoIs( sender = {0}, nodeName = {1} )",
                             sender, nodeName);
            m_peerNetManager.ReceivedBroadcastNodeWhoIs(sender, nodeName);
        }

        public void SendNodeFault(string sender, NodeData nodeInfo)
        {
            m_log.DebugFormat("BroadcastReceiver:SendNodeFault( sender = {0}, nodeInfo.Name = {1} )",
                             sender, nodeInfo.Name);
                m_peerNetManager.ReceivedBroadcastNodeFault(sender, nodeInfo);
        }

        /// <summary>
        /// A heartbeat from a known member only refreshes that member's last-message time. From an
        /// unknown sender, it makes the manager broadcast a WhoIs naming that sender.
        /// </summary>
        public void SendHartbeat(string sender)
        {
            m_log.DebugFormat("BroadcastReceiver:SendHartbeat( sender = {0} )",
                             sender);
            m_peerNetManager.ReceivedBroadcastHartbeat(sender);
        }
        #endregion
    }
}
