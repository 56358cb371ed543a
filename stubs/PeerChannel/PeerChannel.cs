// Stand-in for the framework's NetPeerTcpBinding and PeerNode on Linux: Mono's peer channel has no
// working resolver or transport, so this binding keeps the framework binding's message encoder and
// carries the mesh messages between the nodes of one machine over loopback UDP. Each open channel
// binds one port on 127.0.0.1 and registers it as a file "<port>.<pid>" in a folder per mesh under
// the temp directory; a send goes to every registered port whose process still runs.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;

namespace Pegasus.ServiceModel
{
    /// <summary>
    /// The peer binding with its transport replaced by <see cref="LoopbackPeerTransport"/>.
    /// </summary>
    internal class NetPeerTcpBinding : System.ServiceModel.NetPeerTcpBinding
    {
        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection elements = new BindingElementCollection();
            elements.Add(base.CreateBindingElements().Find<MessageEncodingBindingElement>());
            elements.Add(new LoopbackPeerTransport());
            return (elements);
        }
    }

    /// <summary>
    /// The channel's node in the mesh; its filter decides where a message goes.
    /// </summary>
    internal class PeerNode
    {
        /// <summary>
        /// Only the propagation filter is kept here; WCF's PeerNode also has IsOnline, Port, the
        /// Online and Offline events and RefreshConnection.
        /// </summary>
        public PeerMessagePropagationFilter MessagePropagationFilter { get; set; }
    }

    internal class LoopbackPeerTransport : TransportBindingElement
    {
        public override string Scheme
        {
            get { return ("net.p2p"); }
        }

        public override BindingElement Clone()
        {
            return (new LoopbackPeerTransport());
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return (typeof(TChannel) == typeof(IDuplexChannel));
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            MessageEncoder encoder = context.Binding.Elements.Find<MessageEncodingBindingElement>().CreateMessageEncoderFactory().Encoder;
            return ((IChannelFactory<TChannel>)(object)new LoopbackPeerChannelFactory(context.Binding, encoder));
        }
    }

    internal class LoopbackPeerChannelFactory : ChannelFactoryBase<IDuplexChannel>
    {
        private MessageEncoder m_encoder;

        public LoopbackPeerChannelFactory(IDefaultCommunicationTimeouts timeouts, MessageEncoder encoder) : base(timeouts)
        {
            m_encoder = encoder;
        }

        protected override IDuplexChannel OnCreateChannel(EndpointAddress address, Uri via)
        {
            return (new LoopbackPeerChannel(this, m_encoder, address));
        }

        protected override void OnOpen(TimeSpan timeout)
        {
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return (LoopbackPeerChannel.Begin(() => 0, callback, state));
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
        }
    }

    /// <summary>
    /// One node's channel: sends to the registered ports, receives on its own in a loop.
    /// </summary>
    internal class LoopbackPeerChannel : ChannelBase, IDuplexChannel
    {
        private MessageEncoder                  m_encoder;
        private EndpointAddress                 m_address;
        private PeerNode                        m_node = new PeerNode();
        private BlockingCollection<Message>     m_inbox = new BlockingCollection<Message>();
        private string                          m_folder;
        private string                          m_registration;
        private UdpClient                       m_udp;

        public LoopbackPeerChannel(ChannelManagerBase manager, MessageEncoder encoder, EndpointAddress address) : base(manager)
        {
            m_encoder = encoder;
            m_address = address;
            m_folder = Path.Combine(Path.GetTempPath(), "PeerChannel", address.Uri.Host);
        }

        public EndpointAddress LocalAddress
        {
            get { return (m_address); }
        }

        public EndpointAddress RemoteAddress
        {
            get { return (m_address); }
        }

        public Uri Via
        {
            get { return (m_address.Uri); }
        }

        public override T GetProperty<T>()
        {
            return ((typeof(T) == typeof(PeerNode)) ? (T)(object)m_node : base.GetProperty<T>());
        }

        #region Open and close
        protected override void OnOpen(TimeSpan timeout)
        {
            m_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)m_udp.Client.LocalEndPoint).Port;
            Directory.CreateDirectory(m_folder);
            m_registration = Path.Combine(m_folder, string.Format("{0}.{1}", port, Process.GetCurrentProcess().Id));
            File.WriteAllText(m_registration, string.Empty);

            Thread receiver = new Thread(ReceiveLoop);
            receiver.IsBackground = true;
            receiver.Start();
        }

        protected override void OnClose(TimeSpan timeout)
        {
            OnAbort();
        }

        protected override void OnAbort()
        {
            if (m_udp != null)
            {
                if (m_registration != null)     // Null when the open failed before registering
                {
                    File.Delete(m_registration);
                }
                m_udp.Close();
                try
                {
                    Directory.Delete(m_folder);     // Only when no other node is left in the mesh
                }
                catch (IOException)
                {
                }
            }
            m_inbox.CompleteAdding();
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return (Begin(() => { OnOpen(timeout); return (0); }, callback, state));
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            End<int>(result);
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return (Begin(() => { OnClose(timeout); return (0); }, callback, state));
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            End<int>(result);
        }
        #endregion

        #region Send
        public void Send(Message message)
        {
            Send(message, DefaultSendTimeout);
        }

        /// <summary>
        /// The timeout is not used in this stub, so a send never raises TimeoutException; WCF
        /// channels throw it when a send does not finish in time.
        /// </summary>
        public void Send(Message message, TimeSpan timeout)
        {
            MemoryStream stream = new MemoryStream();
            m_encoder.WriteMessage(message, stream);
            byte[] data = stream.ToArray();

            PeerMessagePropagation propagation = Propagation(message, PeerMessageOrigination.Local);
            if ((propagation & PeerMessagePropagation.Remote) != 0)
            {
                foreach (string file in Directory.GetFiles(m_folder))
                {
                    string[] parts = Path.GetFileName(file).Split('.');
                    if ((file != m_registration) && IsRunning(int.Parse(parts[1])))
                    {
                        m_udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, int.Parse(parts[0])));
                    }
                }
            }
            if ((propagation & PeerMessagePropagation.Local) != 0)
            {
                m_inbox.Add(Decode(data));
            }
        }

        public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
        {
            return (BeginSend(message, DefaultSendTimeout, callback, state));
        }

        public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            return (Begin(() => { Send(message, timeout); return (0); }, callback, state));
        }

        public void EndSend(IAsyncResult result)
        {
            End<int>(result);
        }
        #endregion

        #region Receive
        private void ReceiveLoop()
        {
            try
            {
                IPEndPoint from = null;
                while (true)
                {
                    Message message = Decode(m_udp.Receive(ref from));
                    if ((Propagation(message, PeerMessageOrigination.Remote) & PeerMessagePropagation.Local) != 0)
                    {
                        m_inbox.Add(message);
                    }
                }
            }
            catch (Exception)
            {   // The socket or the inbox was closed
            }
        }

        public Message Receive()
        {
            return (Receive(DefaultReceiveTimeout));
        }

        public Message Receive(TimeSpan timeout)
        {
            Message message;
            if (!TryReceive(timeout, out message))
            {
                throw new TimeoutException("No message arrived in time.");
            }
            return (message);
        }

        /// <summary>
        /// Throws once the channel is closed, which ends the receive loop of the proxy.
        /// </summary>
        public bool TryReceive(TimeSpan timeout, out Message message)
        {
            bool received = m_inbox.TryTake(out message, Milliseconds(timeout));
            if (!received && m_inbox.IsAddingCompleted)
            {
                throw new CommunicationObjectAbortedException("The peer channel is closed.");
            }
            return (received);
        }

        /// <summary>
        /// WaitForMessage and its asynchronous pair throw NotSupportedException in this stub. WCF's
        /// duplex channel instead waits for a message without taking it and returns whether one
        /// arrived within the timeout.
        /// </summary>
        public bool WaitForMessage(TimeSpan timeout)
        {
            throw new NotSupportedException();
        }

        public IAsyncResult BeginReceive(AsyncCallback callback, object state)
        {
            return (BeginReceive(DefaultReceiveTimeout, callback, state));
        }

        public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return (Begin(() => Receive(timeout), callback, state));
        }

        public Message EndReceive(IAsyncResult result)
        {
            return (End<Message>(result));
        }

        public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return (Begin(() => { Message message; bool received = TryReceive(timeout, out message); return (Tuple.Create(received, message)); }, callback, state));
        }

        public bool EndTryReceive(IAsyncResult result, out Message message)
        {
            Tuple<bool, Message> received = End<Tuple<bool, Message>>(result);
            message = received.Item2;
            return (received.Item1);
        }

        public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        public bool EndWaitForMessage(IAsyncResult result)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Helpers
        internal static IAsyncResult Begin<T>(Func<T> work, AsyncCallback callback, object state)
        {
            Task<T> task = Task.Factory.StartNew(s => work(), state);
            if (callback != null)
            {
                task.ContinueWith(t => callback(t));
            }
            return (task);
        }

        private static T End<T>(IAsyncResult result)
        {
            return (((Task<T>)result).GetAwaiter().GetResult());
        }

        private static int Milliseconds(TimeSpan timeout)
        {
            return ((timeout.TotalMilliseconds >= int.MaxValue) ? Timeout.Infinite : (int)timeout.TotalMilliseconds);
        }

        private static bool IsRunning(int processId)
        {
            try
            {
                return (!Process.GetProcessById(processId).HasExited);
            }
            catch (ArgumentException)
            {
                return (false);
            }
        }

        private Message Decode(byte[] data)
        {
            return (m_encoder.ReadMessage(new MemoryStream(data), int.MaxValue));
        }

        private PeerMessagePropagation Propagation(Message message, PeerMessageOrigination origination)
        {
            PeerMessagePropagationFilter filter = m_node.MessagePropagationFilter;
            return ((filter == null) ? PeerMessagePropagation.LocalAndRemote : filter.ShouldMessagePropagate(message, origination));
        }
        #endregion
    }
}
