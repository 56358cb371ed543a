using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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

        [TestMethod]
        public void DeadNodeLeavesOnceTest()
        {
            using (PeerNetworkManager nodeA = CreateNode("NodeA"))
            using (PeerNetworkManager nodeB = CreateNode("NodeB"))
            {
                PeerNetworkManager nodeC = CreateNode("NodeC");
                nodeA.IgnoreMessagesFromSelf = false;   // NodeA hears its own fault broadcast, as each node hears the others' when several saw NodeC die
                nodeA.Connect();
                nodeB.Connect();
                nodeC.Connect();
                Assert.IsTrue(SpinWait.SpinUntil(() => nodeA.GetMemberNodes().Length == 3 && nodeB.GetMemberNodes().Length == 3, 20000));

                // NodeC dies: its timer and listeners stop without the exit broadcast
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                ((Timer)typeof(PeerNetworkManager).GetField("m_hartbeatTimer", flags).GetValue(nodeC)).Dispose();
                ((ServiceHost)typeof(PeerNetworkManager).GetField("m_privateHost", flags).GetValue(nodeC)).Close();
                ((IClientChannel)typeof(PeerNetworkManager).GetField("m_broadcastSender", flags).GetValue(nodeC)).Abort();

                try
                {
                    nodeA.SendPrivateMessage("NodeC", "lost");
                    Assert.Fail("sent to a dead node");
                }
                catch (Exception e) when ((e is TimeoutException) || (e is System.IO.IOException))
                {   // which of the two depends on how far the connection had gone down
                }
                Assert.AreEqual("NodeA exit NodeC,NodeB exit NodeC", string.Join(",", new[] { NextEvent(), NextEvent() }.OrderBy(t => t)));
                string extra;
                Assert.IsFalse(m_events.TryTake(out extra, 2000), extra);
                Assert.IsTrue(Tags(nodeA) == "NodeA:tag NodeA,NodeB:tag NodeB" && Tags(nodeB) == Tags(nodeA), Tags(nodeA) + " / " + Tags(nodeB));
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
