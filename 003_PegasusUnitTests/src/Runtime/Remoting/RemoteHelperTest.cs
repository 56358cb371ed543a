using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Remoting;
using Pegasus.Runtime.Remoting.Messaging;
using Pegasus.Runtime.Serialization.Formatters.Xml;

namespace Pegasus.UnitTests.Runtime.Remoting
{
    [TestClass]
    public class RemoteHelperTest
    {
        public class Calculator : MarshalByRefObject
        {
            public string Join(string text, int count)
            {
                return text + count;
            }

            public string Join(string text, string other)
            {
                return text + other;
            }

            public void Fail()
            {
                throw new InvalidOperationException("remote failure");
            }
        }

        /// <summary>
        /// A call and a remote exception carried as XML over a loopback Tcp channel.
        /// </summary>
        [TestMethod]
        public void PegasusXmlTcpCallTest()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string server = RemoteHelper.SetupAsServer(RemoteChannelType.Tcp, RemoteFormatterType.PegasusXml, IPAddress.Loopback, port);
            string client = RemoteHelper.SetupAsClient(RemoteChannelType.Tcp, RemoteFormatterType.PegasusXml);
            try
            {
                RemoteHelper.RegisterServerType(typeof(Calculator), "Calculator", WellKnownObjectMode.Singleton);
                Calculator calculator = (Calculator)RemoteHelper.GetRemoteObject(RemoteChannelType.Tcp, "127.0.0.1", port, "Calculator");

                Assert.AreEqual("a3", calculator.Join("a", 3));
                Assert.AreEqual("ab", calculator.Join("a", "b"));
                try
                {
                    calculator.Fail();
                    Assert.Fail("The remote exception did not reach the caller");
                }
                catch (InvalidOperationException e)
                {
                    Assert.AreEqual("remote failure", e.Message);
                }
            }
            finally
            {
                RemoteHelper.ShutDownChannel(client);
                RemoteHelper.ShutDownChannel(server);
            }
        }

        public class PlainMessage : IMessage
        {
            public IDictionary Properties
            {
                get { return new Hashtable(); }
            }
        }

        /// <summary>
        /// A message that is not a method message, carried as XML.
        /// </summary>
        [TestMethod]
        public void PegasusMethodCallXmlTest()
        {
            foreach (IMessage message in new IMessage[] { new PlainMessage() })
            {
                MemoryStream stream = new MemoryStream();
                new XmlFormatter2().Serialize(stream, new PegasusMethodCall(message));
                stream.Position = 0;
                IMethodMessage result = (IMethodMessage)new XmlFormatter2().Deserialize(stream);
                Assert.AreEqual((message is IMethodMessage) ? typeof(Calculator).GetConstructor(Type.EmptyTypes) : null, result.MethodBase);
            }
        }
    }
}
