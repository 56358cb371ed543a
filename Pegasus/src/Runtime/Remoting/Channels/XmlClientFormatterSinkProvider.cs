/*
 * Client side of a remoting channel that sends calls as XML. The provider puts an
 * XmlClientFormatterSink in front of the sinks built by the next provider. The sink serializes
 * each method call as a PegasusMethodCall with XmlFormatter2 and hands that stream, with the
 * request URI in the transport headers, to the next channel sink. It then deserializes the reply
 * stream into the message it returns. Only synchronous calls are handled; the asynchronous and
 * stream-level entry points all throw NotSupportedException.
 */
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
    /// Makes the client sink that writes remote calls as XML with the XmlFormatter2.
    /// </summary>
    public class XmlClientFormatterSinkProvider : IClientFormatterSinkProvider
    {
        private IClientChannelSinkProvider m_next;

        /// <summary>
        /// Gets or sets the next sink provider in the chain.
        /// </summary>
        public IClientChannelSinkProvider Next
        {
            get { return m_next; }
            set { m_next = value; }
        }

        /// <summary>
        /// Create the formatter sink in front of the sinks of the next providers.
        /// </summary>
        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            // Next must be set before CreateSink is called. The next providers' sinks are built
            // first and then wrapped by this formatter sink.
            return new XmlClientFormatterSink(m_next.CreateSink(channel, url, remoteChannelData));
        }
    }

    /// <summary>
    /// Writes each call as a PegasusMethodCall and reads the reply the same way (synchronous calls only).
    /// </summary>
    internal class XmlClientFormatterSink : IClientFormatterSink
    {
        private IClientChannelSink m_nextSink;

        public XmlClientFormatterSink(IClientChannelSink nextSink)
        {
            m_nextSink = nextSink;
        }

        public IMessage SyncProcessMessage(IMessage msg)
        {
            // The cast is outside the try, so a message that is not a method call throws
            // InvalidCastException to the caller instead of coming back as a ReturnMessage.
            IMethodCallMessage call = (IMethodCallMessage)msg;
            try
            {
                TransportHeaders requestHeaders = new TransportHeaders();
                // The request URI goes into the headers so that the transport sinks further down
                // know which object the call is for.
                requestHeaders[CommonTransportKeys.RequestUri] = call.Uri;

                MemoryStream requestStream = new MemoryStream();
                new XmlFormatter2().Serialize(requestStream, new PegasusMethodCall(msg));
                // The stream is rewound so the next sink reads the serialized call from its start.
                requestStream.Position = 0;

                ITransportHeaders responseHeaders;
                Stream responseStream;
                m_nextSink.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
                // The response stream is disposed once the reply has been read from it.
                using (responseStream)
                {
                    return (IMessage)new XmlFormatter2().Deserialize(responseStream);
                }
            }
            catch (Exception e)
            {
                // Any failure in serializing, sending or reading comes back as a ReturnMessage
                // that carries the exception for this call.
                return new ReturnMessage(e, call);
            }
        }

        public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
        {
            throw new NotSupportedException("Asynchronous calls are not supported by the Pegasus XML formatter.");
        }

        public IMessageSink NextSink
        {
            // No message sink follows; the call goes on only through NextChannelSink.
            get { return null; }
        }

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            // Calls reach this sink only through SyncProcessMessage, so the channel-sink stream
            // methods all throw.
            throw new NotSupportedException();
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            throw new NotSupportedException();
        }

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
        {
            throw new NotSupportedException();
        }

        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
        {
            throw new NotSupportedException();
        }

        public IClientChannelSink NextChannelSink
        {
            get { return m_nextSink; }
        }

        public IDictionary Properties
        {
            get { return null; }
        }
    }
}
