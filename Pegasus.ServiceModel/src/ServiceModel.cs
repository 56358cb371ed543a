/*
 * Defines the WCF contracts that nodes use to talk to each other, plus the helper types around
 * them. IBroadcast carries one-way messages to every peer and serves as its own callback contract.
 * IPrivate carries node-to-node calls, some of which return a value. NodeFilterMessagesFromSelf
 * decides how peer messages are delivered, and EventArgsMessage packages a received payload
 * together with its sender.
 */
using System;

using System.ServiceModel;
using System.ServiceModel.Channels;


using log4net;

namespace Pegasus.ServiceModel
{
    # region Utility
    /// <summary>
    /// Peer propagation filter that sends locally originated messages only to remote peers, so a
    /// node does not also deliver its own broadcasts to itself.
    /// </summary>
    internal class NodeFilterMessagesFromSelf : PeerMessagePropagationFilter
    {
        private ILog m_log = LogManager.GetLogger(typeof(NodeFilterMessagesFromSelf));

        public NodeFilterMessagesFromSelf()
        {
        }

        public override PeerMessagePropagation ShouldMessagePropagate(Message message, PeerMessageOrigination origination)
        {
            // Messages arriving from other peers keep the default, which delivers them locally and
            // forwards them on.
            PeerMessagePropagation propagation = PeerMessagePropagation.LocalAndRemote;
            
            // -- No local message processing 
            switch(origination)
            {
                case PeerMessageOrigination.Local:
                    // A message originated locally goes only to remote peers and is not processed
                    // by this node.
                    propagation = PeerMessagePropagation.Remote;
                    break;
            }
            return propagation;
        }
    }

    # endregion
    # region EventArgsMessage : EventArgs

    /// <summary>
    /// Event data for a received message; Name returns the sender string that was passed to the
    /// constructor.
    /// </summary>
    public class EventArgsMessage : EventArgs
    {
        private string m_sender;
        private object m_message;

        internal EventArgsMessage(string sender, object message)
        {
            m_sender = sender;
            m_message = message;
        }

        public string Name
        {
            get { return m_sender; }
        }

        public object Message
        {
            get { return m_message; }
        }
    }
    # endregion
    # region IBroadcast

    /// <summary>
    /// CallbackContract names this same interface, so one set of operations is used both for
    /// sending and for receiving broadcasts in duplex.
    /// </summary>
    [ServiceContract(Name = "IBroadcast", Namespace = "http://servicemodel.example", CallbackContract = typeof(IBroadcast))]
    internal interface IBroadcast
    {
        /// <summary>
        /// One-way operation, so no reply message is returned to the sender.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendBroadcastMessage(string sender, object message);

        [OperationContract(IsOneWay = true)]
        void SendNodeEnter(NodeData nodeInfo);

        [OperationContract(IsOneWay = true)]
        void SendNodeExit(NodeData nodeInfo);

        [OperationContract(IsOneWay = true)]
        void SendNodeWhoIs(string sender, string nodeName);

        [OperationContract(IsOneWay = true)]
        void SendNodeFault(string sender, NodeData nodeInfo);

        [OperationContract(IsOneWay = true)]
        void SendHartbeat(string sender);
    }

    /// <summary>
    /// The broadcast channel the DuplexChannelFactory creates: the contract plus the client channel.
    /// </summary>
    internal interface IBroadcastSender : IBroadcast, IClientChannel
    {
    }

    # endregion

    # region IPrivate

    [ServiceContract(Name="IPrivate",  Namespace="http://servicemodel.example")]
    internal interface IPrivate
    {
        /// <summary>
        /// Request-reply operation, so the caller waits for the returned object.
        /// </summary>
        [OperationContract]
        object SendPrivateMessage(string sender, object message);

        [OperationContract]
        bool Ping(string sender);

        [OperationContract(IsOneWay = true)]
        void SendWelcome(string sender, NodeData nodeData);

        [OperationContract(IsOneWay = true)]
        void SendWhoIsAnswer(string sender, NodeData nodeData);

    }

    /// <summary>
    /// The private channel the ChannelFactory creates: the contract plus the client channel.
    /// </summary>
    internal interface IPrivateSender : IPrivate, IClientChannel
    {
    }
    # endregion
}
