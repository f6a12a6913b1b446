using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// All the information needed to represent a router/client connection.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [KnownType(typeof(ConnectivityClientConnectionData))]
    public class ConnectivityClientConnectionData : EndpointConnectionData
    {
        /// <summary>
        /// The connection status of this client.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public ClientConnectionStatus ClientStatus { get; set; }

        /// <summary>
        /// The last command sent down.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public ClientConnectionCommand ClientCommand { get; set; }

        /// <summary>
        /// Copy constructor. The base copies the endpoint fields and this adds the client status
        /// and command.
        /// </summary>
        public ConnectivityClientConnectionData(ConnectivityClientConnectionData c) : base(c)
        {
            this.ClientStatus = c.ClientStatus;
            this.ClientCommand = c.ClientCommand;
        }

        /// <summary>
        /// Converts plain endpoint data. ClientStatus and ClientCommand keep their enum defaults.
        /// </summary>
        public ConnectivityClientConnectionData(EndpointConnectionData endpointConnectionData) : base(endpointConnectionData)
        {
        }

        /// <summary>
        /// Used by the serializers. It starts as an UnSet component named "Unset" until the real
        /// values are filled in.
        /// </summary>
        public ConnectivityClientConnectionData() : base(ComponentType.UnSet, "Unset")
        {
        }
    }
}
