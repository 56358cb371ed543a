using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Pegasus.ServiceModel;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Pegasus.UnitTests.ServiceModel
{
    /// <summary> Two nodes of one mesh in the test process, on free loopback ports. </summary>
    [TestClass]
    public class PeerNetworkManagerTest
    {
        private readonly string m_meshName = "Test" + Guid.NewGuid().ToString("N");
        private readonly BlockingCollection<string> m_events = new BlockingCollection<string>();

        [TestMethod]
        public void TwoNodesMeetAndExchangeMessagesTest()
        {
            using (PeerNetworkManager nodeA = CreateNode("NodeA"))
            using (PeerNetworkManager nodeB = CreateNode("NodeB"))
            {
                nodeA.Connect();
                nodeB.Connect();
                Assert.IsTrue(SpinWait.SpinUntil(() => Tags(nodeA) == "NodeA:tag NodeA,NodeB:tag NodeB"
                    && Tags(nodeB) == Tags(nodeA), 20000), Tags(nodeA) + " / " + Tags(nodeB));

                nodeA.SendBroadcastMessage("hello");
                Assert.AreEqual("NodeB broadcast from NodeA: hello", NextEvent());
                nodeB.SendPrivateMessage("NodeA", "psst");
                Assert.AreEqual("NodeA private from NodeB: psst", NextEvent());
                Assert.ThrowsException<CommunicationException>(() => nodeA.SendPrivateMessage("NodeC", "lost"));

                nodeB.Disconnet();
                Assert.AreEqual("NodeA exit NodeB", NextEvent());
            }
        }

        private PeerNetworkManager CreateNode(string name)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            PeerNetworkManager node = new PeerNetworkManager();
            node.MeshName = m_meshName;
            node.NodeName = name;
            node.NodeTag = "tag " + name;
            node.PrivateListenIPAddresses = IPAddress.Loopback;
            node.PrivateListenPort = port;
            node.OnBroadcastMessageReceived += (s, e) => m_events.Add(name + " broadcast from " + e.Name + ": " + e.Message);
            node.OnPrivateMessageReceived += (s, e) => m_events.Add(name + " private from " + e.Name + ": " + e.Message);
            node.OnNodeExit += (s, e) => m_events.Add(name + " exit " + e.Node.Name);
            return (node);
        }

        private static string Tags(PeerNetworkManager node)
        {
            return (string.Join(",", node.GetMemberNodes().Select(n => n.Name + ":" + n.NodeTag).OrderBy(t => t)));
        }

        private string NextEvent()
        {
            string text;
            return (m_events.TryTake(out text, 10000) ? text : "no event");
        }
    }
}
