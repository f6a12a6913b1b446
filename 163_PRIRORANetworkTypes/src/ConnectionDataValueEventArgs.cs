/*
 * Serializable payload carrying a list of client connection records, which can be built empty,
 * from one record, or from a sequence of records.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class ConnectionDataValueEventArgs : ValueEventArgs
    {
        public ConnectionDataValueEventArgs() : base()
        {
            Connections = new List<ConnectivityClientConnectionData>();
        }

        public ConnectionDataValueEventArgs(ConnectivityClientConnectionData connectionData)
        {
            Connections = new List<ConnectivityClientConnectionData> {connectionData};
        }

        public ConnectionDataValueEventArgs(IEnumerable<ConnectivityClientConnectionData> connectionDatas)
        {
            // Copies the sequence into a new list, so later changes to the source do not affect
            // Connections; a null sequence makes the List constructor throw ArgumentNullException.
            Connections = new List<ConnectivityClientConnectionData>(connectionDatas);
        }

        [ProtoMember(1)]
        [DataMember]
        public List<ConnectivityClientConnectionData> Connections { get; set; }
    }
}
