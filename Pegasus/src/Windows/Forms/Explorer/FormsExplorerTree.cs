/*
 * Shows ExplorerNode objects in a Windows Forms tree view: each shown node gets one TreeNode
 * holding the ExplorerNode in its Tag, and m_explorerNodes maps each node's Key to its TreeNode
 * for direct lookup. A node that loads children on demand gets a single placeholder child so the
 * tree draws an expand button. Expanding it replaces the placeholder by asking the ExplorerNode to
 * load its children, and GetNodeByPath triggers the same load while walking a path. AddNode and
 * RemoveNode keep the dictionary and the visible tree in step, with parents added before their
 * children. Selection changes are passed on through AfterSelect as ExplorerNodes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime;

namespace Pegasus.Windows.Forms.Explorer
{
    /// <summary>
    /// Treeview represintation of the Explorer tree.
    /// </summary>
    internal class FormsExplorerTree: TreeView, IExplorerTree
    {
        /// <summary>
        /// This constant hold the Key value for the dummy child node
        /// that is used to force the lazy loading into the Tree.
        /// </summary>
        private const string DUMMY_CHILD_NODE = "[Children]";

        /// <summary>
        /// Has the same name as TreeView's own AfterSelect event but carries the ExplorerNode of
        /// the selected TreeNode instead of the TreeNode.
        /// </summary>
        public event EventHandler<ExplorerEventArgs> AfterSelect;

        /// <summary>
        /// Gets/Sets the selected node.
        /// </summary>
        /// 
        /// <value>
        /// The selected node.
        /// </value>
        public ExplorerNode SelectedTreeNode
        {
            get
            {
                TreeNode selectedNode = this.SelectedNode;
                if (selectedNode != null)
                {
                    return (ExplorerNode)selectedNode.Tag;
                }
                return null;
            }
            set
            {
                // Lookup goes through the key dictionary, so a null value, an unknown key or a
                // node not shown in the tree clears the selection.
                if( (value != null) && (m_explorerNodes.ContainsKey( value.Key ) ) )
                {
                    this.SelectedNode = m_explorerNodes[ value.Key ];
                }
                else
                {
                    this.SelectedNode = null;
                }
            }
        }

        /// <summary>
        /// Hash of all Explorer Nodes for quick retrieval
        /// by "Key".  Shortens the need to search the tree.
        /// </summary>
        private Dictionary<string, TreeNode> m_explorerNodes = new Dictionary<string, TreeNode>();

        /// <summary>
        /// Simple constructor.
        /// </summary>
        public FormsExplorerTree()
        {
        }

        /// <summary>
        /// Add the node to tree.
        /// </summary>
        /// 
        /// <param name="node">
        /// The node to add.
        /// </param>
        public void AddNode(ExplorerNode node)
        {
            // Only shown nodes enter the dictionary, so a node with ShowInTree false can be added
            // again under the same key without an exception.
            if (!m_explorerNodes.ContainsKey(node.Key))
            {
                node.Tree = this;   // its children load into this tree
                // A hidden node gets only the Tree assignment above and no TreeNode.
                if (node.ShowInTree)
                {
                    //Create a new TreeNode base on this ExplorerNode and 
                    //store a reference in the tags.
                    TreeNode treeNode = new TreeNode();
                    // Every other method gets the ExplorerNode back by casting a TreeNode's Tag.
                    treeNode.Tag = node;
                    treeNode.Text = node.Text;
                    treeNode.ImageIndex = node.ImageIndex;
                    // The same image is used when selected, so the icon does not change on
                    // selection.
                    treeNode.SelectedImageIndex = node.ImageIndex;

                    //add the treenode to the lookup hash so that
                    //we can find it whenever we need.
                    m_explorerNodes.Add(node.Key, treeNode);

                    //if the explorernode has a parent then add the node
                    //to parent.
                    if (node.Parent != null)
                    {
                        // The parent must already have been added and shown; otherwise the
                        // dictionary indexer throws KeyNotFoundException.
                        TreeNode parentNode = m_explorerNodes[node.Parent.Key];

                        //Parent node has lazy loaded placeholder, clear it out.
                        if (HasDummyChild(parentNode))
                        {
                            // Only the first real child finds the placeholder; later children see
                            // a real child and leave the list alone.
                            parentNode.Nodes.Clear();
                        }

                        //Add the child
                        parentNode.Nodes.Add(treeNode);

                        //Update the parent to no longer be in a lazy load state
                        node.Parent.ChildrenLoadded = true;
                    }
                    else
                    {
                        //No parent then just add the node to the forest.
                        Nodes.Add(treeNode);
                    }

                    //Should the node be lazy loaded?
                    if (node.LoadChildrenOnDemand)
                    {
                        //Then add the Place holder pseudo child so that
                        //the node will be expandable, and its children load again.
                        node.ChildrenLoadded = false;
                        // The placeholder's Tag is a string rather than an ExplorerNode, which is
                        // how HasDummyChild and RemoveNodeChildren tell it from real children.
                        TreeNode dummy = new TreeNode();
                        dummy.Tag = DUMMY_CHILD_NODE;
                        dummy.Text = DUMMY_CHILD_NODE;
                        treeNode.Nodes.Add(dummy);
                    }
                }
            }
            else
            {
                // A shown node's key can be in the tree only once.
                throw new ExplorerViewException("Node with Key already exist in the ExplorerView.");
            }

            return;
        }

        /// <summary>
        /// Removes a node from the tree.
        /// </summary>
        /// 
        /// <param name="node">
        /// Node to remove
        /// </param>
        public void RemoveNode(ExplorerNode node)
        {
            //Check that the item is still in the list.
            if( m_explorerNodes.ContainsKey( node.Key ) )
            {
                TreeNode treeNode = m_explorerNodes[node.Key];
                //Remove the descendants first so that their keys go too.
                this.RemoveNodeChildren(node);
                // Remove detaches the TreeNode from whichever collection holds it, the parent's or
                // the root's.
                treeNode.Remove();
                // Dropping the key lets a node with the same key be added again later.
                m_explorerNodes.Remove(node.Key);
            }
        }

        /// <summary>
        /// Removes all Children of the node.
        /// </summary>
        /// 
        /// <param name="parentNode">
        /// The parent node.
        /// </param>
        public void RemoveNodeChildren(ExplorerNode parentNode)
        {
            // An unknown or hidden parent is ignored.
            if (m_explorerNodes.ContainsKey(parentNode.Key))
            {
                TreeNode treeNode = m_explorerNodes[parentNode.Key];
                //Copy the children nodes collection to an array
                TreeNode[] nodes = new TreeNode[treeNode.Nodes.Count];
                // The copy is needed because each RemoveNode below takes a child out of
                // treeNode.Nodes while the loop runs.
                treeNode.Nodes.CopyTo(nodes, 0);
                foreach (TreeNode childTreeNode in nodes)
                {
                    //The lazy load place holder is no ExplorerNode and stays.
                    if (childTreeNode.Tag is ExplorerNode)
                    {
                        // Recursion is depth first: each child clears its own descendants before
                        // it is detached, so every key under the parent leaves the dictionary.
                        this.RemoveNode((ExplorerNode)childTreeNode.Tag);
                    }
                }
            }
        }

        /// <summary>
        /// Quick way to retrieve an ExplorerNode from the tree based on
        /// its key.
        /// </summary>
        /// 
        /// <param name="key">
        /// Node.Key value for the node to get.
        /// </param>
        /// 
        /// <returns>
        /// The associated ExplorerNode with the key.
        /// </returns>
        public ExplorerNode GetNodeByKey(string key)
        {
            // Returns null for unknown keys and for nodes added with ShowInTree false.
            if (m_explorerNodes.ContainsKey(key))
            {
                return (ExplorerNode)m_explorerNodes[key].Tag;
            }
            return null;
        }

        /// <summary>
        /// Retrieves the an <see cref="ExplorerNode"/> from the tree based on its path.
        /// </summary>
        /// 
        /// <param name="path">
        /// Path that specifies the location in the tree where the node is contained.
        /// (Path's are makde up of all the nodes from RootNode to the required Node.
        /// i.e. "\Parent\ChildNode")
        /// </param>
        /// 
        /// <returns>
        /// If found, the ExplorerNode that is located at the specified path; null otherwise.
        /// </returns>
        public ExplorerNode GetNodeByPath(string path)
        {
            // E.g. "\Parent\ChildNode" trims to "Parent\ChildNode" and splits into Parent and
            // ChildNode, matched level by level against node text. Split always yields at least
            // one name, so the loop runs at least once and currentTreeNode is set when the final
            // return is reached; an empty path yields one empty name.
            TreeNode currentTreeNode = null;
            //Split the name, using backslash (same as the path seperator) as the divider
            string[] nodeNames = path.Trim('\\').Split('\\');
            
            //retrieve the nodes at the rooot level.
            TreeNodeCollection nodes = this.Nodes;
            
            //search for the node.
            foreach (string nodeName in nodeNames)
            {
                //check for a node in our collection node with a matching name
                currentTreeNode = this.GetTreeNodeByName(nodes, nodeName);
                if (currentTreeNode != null)
                {
                    ExplorerNode currentExplorerNode = (ExplorerNode)currentTreeNode.Tag;
                    //Check if this node is lazy loaded and load if needed.
                    if (!currentExplorerNode.ChildrenLoadded)
                    {
                        // Loading comes before descending so a lazily loaded node's children can
                        // be searched; it also runs for the last name in the path.
                        currentExplorerNode.LoadChildNodes();
                    }
                    //set our node collection to the current nodes' children
                    nodes = currentTreeNode.Nodes;
                }
                else
                {
                    //couldn't find this node, bale
                    return null;
                }
            }
            //if get all the way here, return the ExplorerNode
            return (ExplorerNode)currentTreeNode.Tag;
        }

        /// <summary>
        /// Set the imagelist that is to be used for the icons
        /// of the nodes in the tree.
        /// </summary>
        /// 
        /// <param name="imageList">
        /// The image list.
        /// </param>
        public void SetImageList(ImageList imageList)
        {
            // The ImageIndex values set in AddNode refer to images in this list.
            this.ImageList = imageList;
        }

        /// <summary>
        /// Get the selected treenode and calls the AfterSelect event to
        /// notify the explorer.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnAfterSelect(TreeViewEventArgs args)
        {
            // The base call runs handlers of TreeView's own event before the ExplorerNode event is
            // raised.
            base.OnAfterSelect(args);

            if (AfterSelect != null)
            {
                //resolve explorer node.
                AfterSelect(this, new ExplorerEventArgs((ExplorerNode)args.Node.Tag));
            }
        }

         /// <summary>
        /// Specifically designed to evaluate if the Children Nodes for a TreeNode
        /// need to be Lazy Loaded.
        /// </summary>
        /// 
        /// <param name="args"></param>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs args)
        {
            //Allow the parent to get a look at the node
            //incase it needs to do anything.
            base.OnBeforeExpand(args);

            // A handler of the base event can cancel the expansion, in which case the placeholder
            // stays and nothing is loaded.
            if (!args.Cancel)
            {
                TreeNode currentNode = args.Node;
                //Check if the current node needs to have its children loaded.
                if (HasDummyChild(currentNode))
                {
                    //Clear the nodes place holder.
                    currentNode.Nodes.Clear();

                    //Get the current explorer node
                    ExplorerNode currentExplorerNode = currentNode.Tag as ExplorerNode;
                    // The Tag is checked rather than cast, so a node whose Tag is not an
                    // ExplorerNode just expands empty.
                    if (currentExplorerNode != null)
                    {
                        // The placeholder was cleared before loading, so a load that adds no
                        // children leaves the node with none rather than with the placeholder
                        // showing.
                        currentExplorerNode.LoadChildNodes();
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the node has the special lazy loaded
        /// place holding child within it.
        /// </summary>
        /// 
        /// <param name="node">
        /// The specfic tree node to evaluate.
        /// </param>
        /// 
        /// <remarks>
        /// This method looks first to see if the node has only a single node 
        /// child (the place holder).  Then it checks the value
        /// to ensure that the child's value is the DUMMY_CHILD_NODE.
        /// </remarks>
        /// 
        /// <returns>
        /// True if the node has a single place holding child;
        /// false otherwise.
        /// </returns>
        protected bool HasDummyChild(TreeNode node)
        {
            //For performance only check the node if it 
            //has a single child
            if ((node.Nodes.Count == 1) &&
                (node.Nodes[0].Tag is string) &&
                (((string)node.Nodes[0].Tag) == DUMMY_CHILD_NODE))
            {
                // Reached only when the single child's Tag equals the placeholder key; a single
                // real child has an ExplorerNode Tag and gives false.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the node from the provided collection of nodes that matches
        /// the given node name, or null if no matching name is found.
        /// </summary>
        /// 
        /// <param name="nodes">
        /// The node collection to evaluate.
        /// </param>
        /// 
        /// <param name="name">
        /// The name of the node to look for.
        /// </param>
        /// 
        /// <returns>
        /// The found node; null otherwise
        /// </returns>
        protected TreeNode GetTreeNodeByName(TreeNodeCollection nodes, string name)
        {
            foreach (TreeNode node in nodes)
            {
                // Comparison is exact and case-sensitive, and the first match wins when siblings
                // share a text.
                if (node.Text == name)
                {
                    return node;
                }
            }

            return null;
        }
    }
}
