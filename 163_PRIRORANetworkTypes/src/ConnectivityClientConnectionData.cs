/*
 * Extends the endpoint connection record with a client status and a client command, both
 * serialized alongside the inherited fields.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [KnownType(typeof(ConnectivityClientConnectionData))]
    [DataContract]
    public class ConnectivityClientConnectionData : EndpointConnectionData 
    {
        public ConnectivityClientConnectionData(ConnectivityClientConnectionData c) : base(c)
        {
            ClientStatus = c.ClientStatus;
            ClientCommand = c.ClientCommand;
        }

        /// <summary>
        /// Copies only the base fields; ClientStatus and ClientCommand keep their enum defaults.
        /// </summary>
        public ConnectivityClientConnectionData(EndpointConnectionData endpointConnectionData) : base(endpointConnectionData)
        {
        }

        /// <summary>
        /// Goes through the base constructor with ComponentType.UnSet and the literal Unset as both
        /// machine name and user name.
        /// </summary>
        public ConnectivityClientConnectionData() : base(ComponentType.UnSet, "Unset")
        {
            
        }

        [ProtoMember(1)]
        [DataMember]
        public ClientConnectionStatus ClientStatus { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public ClientConnectionCommand ClientCommand { get; set; }
    }
}
