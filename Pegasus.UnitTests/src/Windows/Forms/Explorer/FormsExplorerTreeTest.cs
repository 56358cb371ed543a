/*
 * Checks FormsExplorerTree and ExplorerNodeCollection through their public calls. All nodes come
 * from NewNode, which marks every node to load its children on demand. The first test shows that a
 * root's children exist only after its tree node is expanded, through the LoadingChildNodes
 * handler, and that they can be found by key and by a path of texts, removed and added again. The
 * others show that adding a second node with the same key throws ExplorerViewException, and that
 * both collection indexers keep the list and the key lookup in step.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Pegasus.Windows.Forms.Explorer;

namespace Pegasus.UnitTests.Windows.Forms.Explorer
{
    /// <summary> Unit test for the FormsExplorerTree class. </summary>
    [TestClass]
    public class FormsExplorerTreeTest
    {
        [TestMethod]
        public void LazyLoadFindAndRemoveTest()
        {
            using (FormsExplorerTree tree = new FormsExplorerTree())
            {
                ExplorerNode root = NewNode("root", "Root");
                root.LoadingChildNodes += delegate(object sender, ExplorerEventArgs args)
                {
                    args.Node.ChildNodes.Add(NewNode("a", "A"));
                    args.Node.ChildNodes.Add(NewNode("b", "B"));
                };
                tree.AddNode(root);
                // The handler has not run before expansion, so no child is known by key.
                Assert.IsNull(tree.GetNodeByKey("a"));

                tree.Nodes[0].Expand();
                Assert.AreEqual(2, tree.Nodes[0].Nodes.Count);
                // The path is made of node texts, not keys.
                Assert.AreEqual("b", tree.GetNodeByPath(@"\Root\B").Key);
                Assert.AreSame(root, tree.GetNodeByKey("b").Parent);

                // B is not expanded: only its place holder is below it.
                tree.RemoveNodeChildren(tree.GetNodeByKey("b"));
                // Removing the root also takes its children out of key and path lookup.
                tree.RemoveNode(root);
                Assert.IsNull(tree.GetNodeByKey("a"));
                Assert.IsNull(tree.GetNodeByPath(@"\Root"));
                tree.AddNode(root);
                // Once the root is added again, its child B is found by path again.
                Assert.AreEqual("b", tree.GetNodeByPath(@"\Root\B").Key);
            }
        }

        [TestMethod]
        [ExpectedException(typeof(ExplorerViewException))]
        public void AddNodeTwiceTest()
        {
            using (FormsExplorerTree tree = new FormsExplorerTree())
            {
                tree.AddNode(NewNode("a", "A"));
                tree.AddNode(NewNode("a", "A"));
            }
        }

        [TestMethod]
        public void CollectionIndexersKeepListAndKeysTest()
        {
            ExplorerNodeCollection nodes = new ExplorerNodeCollection();
            nodes.Add(NewNode("a", "A"));

            // Setting by index replaces the node, and the old key 'a' leaves the lookup.
            nodes[0] = NewNode("b", "B");
            Assert.IsFalse(nodes.ContainsKey("a"));
            Assert.AreSame(nodes[0], nodes["b"]);

            nodes["c"] = NewNode("c", "C");
            // Setting an existing key replaces that entry in place, so the count stays 2 and B2
            // stays at index 0, while the new key 'c' sits at index 1.
            nodes["b"] = NewNode("b", "B2");
            Assert.AreEqual(2, nodes.Count);
            Assert.AreEqual("B2", nodes[0].Text);
            Assert.AreEqual(1, nodes.IndexOf("c"));
        }

        private static ExplorerNode NewNode(string key, string text)
        {
            ExplorerNode node = new ExplorerNode();
            node.Key = key;
            node.Text = text;
            node.LoadChildrenOnDemand = true;
            return node;
        }
    }
}
