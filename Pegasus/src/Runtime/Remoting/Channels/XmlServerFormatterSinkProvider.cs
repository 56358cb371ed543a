using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

using Pegasus.Runtime.Remoting.Messaging;
using Pegasus.Runtime.Serialization.Formatters.Xml;

namespace Pegasus.Runtime.Remoting.Channels
{
    /// <summary>
    /// Makes the server sink that reads remote calls written by the XmlClientFormatterSinkProvider.
    /// </summary>
    public class XmlServerFormatterSinkProvider : IServerFormatterSinkProvider
    {
        private IServerChannelSinkProvider m_next;

        /// <summary>
        /// Gets or sets the next sink provider in the chain.
        /// </summary>
        public IServerChannelSinkProvider Next
        {
            get { return m_next; }
            set { m_next = value; }
        }

        /// <summary>
        /// Create the formatter sink in front of the sinks of the next providers.
        /// </summary>
        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            return new XmlServerFormatterSink(m_next != null ? m_next.CreateSink(channel) : null, channel);
        }

        /// <summary>
        /// The formatter adds no channel data.
        /// </summary>
        public void GetChannelData(IChannelDataStore channelData)
        {
        }
    }

    /// <summary>
    /// Reads each call, dispatches it and writes the reply as a PegasusMethodCall.
    /// </summary>
    internal class XmlServerFormatterSink : IServerChannelSink
    {
        private IServerChannelSink m_nextSink;
        private IChannelReceiver m_receiver;

        public XmlServerFormatterSink(IServerChannelSink nextSink, IChannelReceiver receiver)
        {
            m_nextSink = nextSink;
            m_receiver = receiver;
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            MethodCall call = new MethodCall((IMessage)new XmlFormatter2().Deserialize(requestStream));

            // the request URI may be the full URL of the object; dispatch needs the object URI
            string uri = (string)requestHeaders[CommonTransportKeys.RequestUri];
            string objectUri;
            m_receiver.Parse(uri, out objectUri);
            call.Uri = (objectUri != null) ? objectUri : uri;

            ServerProcessing processing = ChannelServices.DispatchMessage(sinkStack, call, out responseMsg);

            responseHeaders = new TransportHeaders();
            responseStream = new MemoryStream();
            new XmlFormatter2().Serialize(responseStream, new PegasusMethodCall(responseMsg));
            responseStream.Position = 0;
            return processing;
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            throw new NotSupportedException("Asynchronous calls are not supported by the Pegasus XML formatter.");
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
        {
            return null;
        }

        public IServerChannelSink NextChannelSink
        {
            get { return m_nextSink; }
        }

        public IDictionary Properties
        {
            get { return null; }
        }
    }
}
