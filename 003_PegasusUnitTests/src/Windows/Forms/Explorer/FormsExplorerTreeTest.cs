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
                ExplorerNode root = NewNode(tree, "root", "Root");
                root.LoadingChildNodes += delegate(object sender, ExplorerEventArgs args)
                {
                    args.Node.ChildNodes.Add(NewNode(tree, "a", "A"));
                    args.Node.ChildNodes.Add(NewNode(tree, "b", "B"));
                };
                tree.AddNode(root);
                Assert.IsNull(tree.GetNodeByKey("a"));

                tree.Nodes[0].Expand();
                Assert.AreEqual(2, tree.Nodes[0].Nodes.Count);
                Assert.AreEqual("b", tree.GetNodeByPath(@"\Root\B").Key);
                Assert.AreSame(root, tree.GetNodeByKey("b").Parent);

                // B is not expanded: only its place holder is below it.
                tree.RemoveNodeChildren(tree.GetNodeByKey("b"));
                tree.RemoveNode(root);
                Assert.IsNull(tree.GetNodeByKey("a"));
                Assert.IsNull(tree.GetNodeByPath(@"\Root"));
                tree.AddNode(root);
            }
        }

        [TestMethod]
        [ExpectedException(typeof(ExplorerViewException))]
        public void AddNodeTwiceTest()
        {
            using (FormsExplorerTree tree = new FormsExplorerTree())
            {
                tree.AddNode(NewNode(tree, "a", "A"));
                tree.AddNode(NewNode(tree, "a", "A"));
            }
        }

        private static ExplorerNode NewNode(FormsExplorerTree tree, string key, string text)
        {
            ExplorerNode node = new ExplorerNode();
            node.Key = key;
            node.Text = text;
            node.LoadChildrenOnDemand = true;
            node.Tree = tree;
            return node;
        }
    }
}
