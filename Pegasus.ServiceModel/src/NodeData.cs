/*
 * Serializable description of one node, carried in broadcast and private calls: its name, machine,
 * address, private TCP port and tag as XML.
 */
using System.Net;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Pegasus.ServiceModel
{
    [DataContract]
    class NodeData
    {
        [DataMember]
        internal string Name;
        [DataMember]
        internal string MachineName;
        [DataMember]
        internal IPAddress IPAddress;
        [DataMember]
        internal int Port;
        [DataMember]
        internal string Tag;
    }
}
