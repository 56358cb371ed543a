/*
 * Runs several PeerNetworkManager nodes of one mesh inside the test process and watches what they
 * report. CreateNode gives each node a free loopback port and turns its broadcast, private and
 * exit events into text lines in the shared m_events queue, each prefixed with the receiving
 * node's name; NextEvent reads that queue with a timeout. Tags renders a node's member view as
 * sorted name:tag pairs, so two views can be compared as strings. Die reaches private fields by
 * reflection to stop a node's timer, private host and broadcast channel without the exit
 * broadcast, so to the others the node looks like a crashed process.
 */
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
        /// <summary>
        /// A fresh mesh name per test instance keeps the nodes of one test from meeting those of
        /// another run.
        /// </summary>
        private readonly string m_meshName = "Test" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Every node's handlers write into this one queue, so tests that expect events from two
        /// nodes sort them before comparing.
        /// </summary>
        private readonly BlockingCollection<string> m_events = new BlockingCollection<string>();

        [TestMethod]
        public void TwoNodesMeetAndExchangeMessagesTest()
        {
            using (PeerNetworkManager nodeA = CreateNode("NodeA"))
            using (PeerNetworkManager nodeB = CreateNode("NodeB"))
            {
                nodeA.Connect();
                nodeB.Connect();
                // Membership spreads asynchronously, so the test polls for up to 20 seconds until
                // both nodes list both members; the failure message shows both views.
                Assert.IsTrue(SpinWait.SpinUntil(() => Tags(nodeA) == "NodeA:tag NodeA,NodeB:tag NodeB"
                    && Tags(nodeB) == Tags(nodeA), 20000), Tags(nodeA) + " / " + Tags(nodeB));

                nodeA.SendBroadcastMessage("hello");
                Assert.AreEqual("NodeB broadcast from NodeA: hello", NextEvent());
                nodeB.SendPrivateMessage("NodeA", "psst");
                Assert.AreEqual("NodeA private from NodeB: psst", NextEvent());
                // NodeC never joined, so a private send to it throws instead of being dropped.
                Assert.ThrowsException<CommunicationException>(() => nodeA.SendPrivateMessage("NodeC", "lost"));

                // Disconnet, unlike Die, announces the leave, so NodeA reports NodeB's exit.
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
                // NodeC stays outside the using blocks; Die stops it by hand and it is never
                // disposed.
                PeerNetworkManager nodeC = CreateNode("NodeC");
                nodeA.IgnoreMessagesFromSelf = false;   // NodeA hears its own fault broadcast, as each node hears the others' when several saw NodeC die
                nodeA.Connect();
                nodeB.Connect();
                nodeC.Connect();
                Assert.IsTrue(SpinWait.SpinUntil(() => nodeA.GetMemberNodes().Length == 3 && nodeB.GetMemberNodes().Length == 3, 20000));

                Die(nodeC);

                try
                {
                    // The send to NodeC is expected to fail because its private host has been
                    // closed.
                    nodeA.SendPrivateMessage("NodeC", "lost");
                    Assert.Fail("sent to a dead node");
                }
                catch (Exception e) when ((e is TimeoutException) || (e is System.IO.IOException))
                {   // which of the two depends on how far the connection had gone down
                }
                // Both survivors must report NodeC's exit; the two events are sorted because the
                // order in which they arrive from the two nodes is not fixed.
                Assert.AreEqual("NodeA exit NodeC,NodeB exit NodeC", string.Join(",", new[] { NextEvent(), NextEvent() }.OrderBy(t => t)));
                string extra;
                // Waiting two more seconds for any further event checks that each node reports
                // NodeC's exit only once, even though NodeA also hears its own fault broadcast;
                // any extra event becomes the failure message.
                Assert.IsFalse(m_events.TryTake(out extra, 2000), extra);
                // Both survivors' member lists have shrunk back to NodeA and NodeB.
                Assert.IsTrue(Tags(nodeA) == "NodeA:tag NodeA,NodeB:tag NodeB" && Tags(nodeB) == Tags(nodeA), Tags(nodeA) + " / " + Tags(nodeB));
            }
        }

        [TestMethod]
        public void DeadNodeEntersAgainUnderItsNameTest()
        {
            using (PeerNetworkManager nodeA = CreateNode("NodeA"))
            {
                PeerNetworkManager nodeB = CreateNode("NodeB");
                nodeA.PingInteralval = 60000;   // NodeA does not find the dead NodeB out by a ping meanwhile
                nodeA.Connect();
                nodeB.Connect();
                Assert.IsTrue(SpinWait.SpinUntil(() => nodeA.GetMemberNodes().Length == 2, 20000));
                Die(nodeB);

                using (PeerNetworkManager newNodeB = CreateNode("NodeB"))
                {   // NodeA still lists the dead NodeB when the new one enters
                    newNodeB.Connect();
                    // The new NodeB has a fresh port from CreateNode but the old name; its member
                    // list must settle on both nodes with their tags.
                    Assert.IsTrue(SpinWait.SpinUntil(() => Tags(newNodeB) == "NodeA:tag NodeA,NodeB:tag NodeB", 20000), Tags(newNodeB));
                    // The message arrives, so NodeA's send under the name NodeB reaches the new
                    // node and not the dead one's closed host.
                    nodeA.SendPrivateMessage("NodeB", "again");
                    Assert.AreEqual("NodeB private from NodeA: again", NextEvent());
                }
            }
        }

        [TestMethod]
        public void ConnectAgainAfterFailedConnectTest()
        {
            using (PeerNetworkManager node = CreateNode("NodeA"))
            {
                // With this mesh name Connect throws UriFormatException; the test then checks that
                // the node can still connect once the name is valid.
                node.MeshName = "Bad mesh";
                Assert.ThrowsException<UriFormatException>(() => node.Connect());
                node.MeshName = m_meshName;
                node.Connect();     // on the same private port
                Assert.IsTrue(node.IsConnected);
            }
        }

        [TestMethod]
        public void HartbeatWhileDisconnectingTest()
        {
            // This node is not in a using block; the finally calls Die on it instead of disposing
            // it.
            PeerNetworkManager node = CreateNode("NodeA");
            node.Connect();
            try
            {   // Disconnet aborts the peer channel while the timer's callback is on its way to send a beat
                ((IClientChannel)Field(node, "m_broadcastSender")).Abort();
                // OnHartbeatTimer is invoked by reflection with a null state, as the timer would
                // call it, after the channel was aborted; the test passes as long as this call
                // does not throw.
                typeof(PeerNetworkManager).GetMethod("OnHartbeatTimer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(node, new object[] { null });
            }
            finally
            {
                Die(node);
            }
        }

        /// <summary> The node's process dies: its timer and listeners stop without the exit broadcast. </summary>
        private static void Die(PeerNetworkManager node)
        {
            ((Timer)Field(node, "m_hartbeatTimer")).Dispose();
            ((ServiceHost)Field(node, "m_privateHost")).Close();
            ((IClientChannel)Field(node, "m_broadcastSender")).Abort();
        }

        /// <summary>
        /// Reads a private instance field by name; a name that does not exist makes GetField return
        /// null, and the call then throws NullReferenceException.
        /// </summary>
        private static object Field(PeerNetworkManager node, string name)
        {
            return (typeof(PeerNetworkManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(node));
        }

        private PeerNetworkManager CreateNode(string name)
        {
            // Binding to port 0 lets the system pick a free loopback port, which is released at
            // once and handed to the node as its private port.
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
            // Each handler captures the node's name, so a queued line tells which node received
            // the event.
            node.OnBroadcastMessageReceived += (s, e) => m_events.Add(name + " broadcast from " + e.Name + ": " + e.Message);
            node.OnPrivateMessageReceived += (s, e) => m_events.Add(name + " private from " + e.Name + ": " + e.Message);
            node.OnNodeExit += (s, e) => m_events.Add(name + " exit " + e.Node.Name);
            return (node);
        }

        private static string Tags(PeerNetworkManager node)
        {
            // Sorting makes the string independent of the order in which GetMemberNodes returns
            // members.
            return (string.Join(",", node.GetMemberNodes().Select(n => n.Name + ":" + n.NodeTag).OrderBy(t => t)));
        }

        private string NextEvent()
        {
            string text;
            // After 10 seconds without an event it returns the text 'no event', so an assertion
            // fails with a readable value instead of hanging.
            return (m_events.TryTake(out text, 10000) ? text : "no event");
        }
    }
}
