/*
 * Serializable value holding a list of endpoint connection data. The constructors build an empty
 * list, a list with one entry, or a new list filled from a sequence. The setter is private, but
 * the list itself can still be changed by anyone holding it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class ConnectionDataValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public List<EndpointConnectionData> Connections { get; private set; }

        public ConnectionDataValueEventArgs()
        {
            this.Connections = new List<EndpointConnectionData>();
        }
        
        public ConnectionDataValueEventArgs(EndpointConnectionData connectionData)
        {
            // A null argument gives a list holding one null entry, not an empty list.
            this.Connections = new List<EndpointConnectionData> { connectionData };
        }
        
        public ConnectionDataValueEventArgs(IEnumerable<EndpointConnectionData> connectionDatas)
        {
            // The new List copies the elements, so later changes to the source collection don't
            // reach this list; a null sequence throws ArgumentNullException.
            this.Connections = new List<EndpointConnectionData>(connectionDatas);
        }
    }
}
