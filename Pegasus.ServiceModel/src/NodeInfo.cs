/*
 * Gives callers a read-only view of a node, built from a NodeData, as returned by
 * PeerNetworkManager.GetMemberNodes and the node enter and exit events. Every instance is built
 * fresh from the NodeData, so the tag is deserialized again for each view.
 */
using System.Net;
using Pegasus.Runtime.Serialization;

namespace Pegasus.ServiceModel
{
    /// <summary>
    /// Represents remote nodes in the peer network
    /// </summary>
    public class NodeInfo
    {
        string                      m_name;
        string                      m_machineName;
        IPAddress                   m_ipAddress;
        /// <summary>
        /// Null when the node announced no tag.
        /// </summary>
        object                      m_tag;

        /// <summary>
        /// Creates a new instance of the NodeInfo class
        /// </summary>
        internal NodeInfo(NodeData nodeInfo)
        {
            m_name = nodeInfo.Name;
			m_machineName = nodeInfo.MachineName;
			m_ipAddress = nodeInfo.IPAddress;
            // A null or empty Tag means the node had no tag. Only a non-empty string is turned
            // back into an object, using the same SerializationHelper that
            // PeerNetworkManager.Connect used to write it.
            if (!string.IsNullOrEmpty(nodeInfo.Tag))
            {
                m_tag = SerializationHelper.XmlToObject(nodeInfo.Tag);
            }
        }

        /// <summary>
        /// Gets the name of the node
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the name of the machine that the node is running on
        /// </summary>
        public string MachineName
        {
            get { return m_machineName; }
        }

        /// <summary>
        /// Gets the IP address of the node
        /// </summary>
        public IPAddress IPAddress
        {
            get { return m_ipAddress; }
        }

        /// <summary>
        /// Gets the tag specified by the node when it entered the peer network
        /// </summary>
        public object NodeTag
        {
            get { return m_tag; }
        }

        /// <summary>
        /// Returns the string value of this instance of the NodeInfo class
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return m_name;
        }
    }
}
