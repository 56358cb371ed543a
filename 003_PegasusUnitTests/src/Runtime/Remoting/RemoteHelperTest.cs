using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Runtime.Remoting;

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
    }
}
