/*
 * Exercises RemoteHelper and the Pegasus XML remoting formatter. One test opens a server channel
 * and a client Tcp channel on a free loopback port, registers Calculator as a singleton, and
 * checks that overloaded calls and a thrown exception cross the channel. Another serializes
 * PegasusMethodCall wrappers with XmlFormatter2 and checks the MethodBase that comes back. The
 * last sets up servers for subnet lists and reads the bound address from the returned channel
 * name. Every channel is shut down after use, so later tests can open their own.
 */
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
        /// <summary>
        /// Served over remoting, so it derives from MarshalByRefObject and its calls run on the
        /// server's instance; the two Join overloads differ only in the type of the second
        /// parameter.
        /// </summary>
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
            // Port 0 lets the system pick a free port, and the listener stops right away so the
            // server channel can bind that port.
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

                // The overload that runs shows the call carries its signature: ("a", 3) gives a3
                // and ("a", "b") gives ab.
                Assert.AreEqual("a3", calculator.Join("a", 3));
                Assert.AreEqual("ab", calculator.Join("a", "b"));
                try
                {
                    calculator.Fail();
                    // This is reached only if Fail returns normally; Assert.Fail throws an
                    // AssertFailedException, which escapes the catch below.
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

        /// <summary>
        /// An IMessage that is not an IMethodMessage, so it carries no method to restore.
        /// </summary>
        public class PlainMessage : IMessage
        {
            public IDictionary Properties
            {
                get { return new Hashtable(); }
            }
        }

        /// <summary>
        /// A constructor call and a message that is not a method message, carried as XML.
        /// </summary>
        [TestMethod]
        public void PegasusMethodCallXmlTest()
        {
            string type = typeof(Calculator).AssemblyQualifiedName;
            // These headers describe a ConstructionCall for Calculator's parameterless
            // constructor.
            IMessage construction = new ConstructionCall(new Header[] { new Header("__MethodName", ".ctor"), new Header("__TypeName", type),
                new Header("__ActivationTypeName", type), new Header("__MethodSignature", Type.EmptyTypes), new Header("__Args", new object[0]) });
            foreach (IMessage message in new IMessage[] { construction, new PlainMessage() })
            {
                MemoryStream stream = new MemoryStream();
                new XmlFormatter2().Serialize(stream, new PegasusMethodCall(message));
                stream.Position = 0;
                IMethodMessage result = (IMethodMessage)new XmlFormatter2().Deserialize(stream);
                // The construction call must come back with that constructor as its MethodBase,
                // and the plain message with null.
                Assert.AreEqual((message is IMethodMessage) ? typeof(Calculator).GetConstructor(Type.EmptyTypes) : null, result.MethodBase);
            }
        }

        /// <summary>
        /// A server set up for a subnet binds to a machine address inside it, else to the loopback address.
        /// </summary>
        [TestMethod]
        public void SetupAsServerSubnetTest()
        {
            // Takes the machine's first IPv4 address; on a machine without one, Array.Find returns
            // null and the test throws.
            byte[] address = Array.Find(Dns.GetHostEntry(Environment.MachineName).AddressList,
                delegate(IPAddress a) { return a.AddressFamily == AddressFamily.InterNetwork; }).GetAddressBytes();
            // the first byte less one of its bits: a subnet whose set bits the address has, yet outside it
            string outside = new IPAddress(new byte[] { (byte)(address[0] & (address[0] - 1)), 0, 0, 0 }).ToString();
            string inside = new IPAddress(new byte[] { address[0], address[1], address[2], 0 }).ToString();

            foreach (string subnet in new string[] { outside, inside })
            {
                // Port 0 and a one-entry subnet list; the channel is shut down at once because
                // only its returned name is checked.
                string server = RemoteHelper.SetupAsServer(RemoteChannelType.Tcp, RemoteFormatterType.Binary, 0, new string[] { subnet });
                RemoteHelper.ShutDownChannel(server);
                // Between Address and Port, the name must carry the machine address for the inside
                // subnet and the loopback address otherwise.
                StringAssert.Contains(server, "Address" + (subnet == inside ? new IPAddress(address) : IPAddress.Loopback) + "Port");
            }
        }
    }
}
