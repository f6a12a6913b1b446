using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// All the information needed to represent a server/router connection.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [KnownType(typeof(ConnectivityServerConnectionData))]
    public class ConnectivityServerConnectionData : EndpointConnectionData
    {
        /// <summary>
        /// The connection status of this server.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public ServerConnectionStatus ServerStatus { get; set; }

        /// <summary>
        /// The last command sent down.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public ServerConnectionCommand ServerCommand { get; set; }

        /// <summary>
        /// Copy constructor. The base copies the endpoint fields and this adds the server status
        /// and command.
        /// </summary>
        public ConnectivityServerConnectionData(ConnectivityServerConnectionData c) : base(c)
        {
            this.ServerStatus = c.ServerStatus;
            this.ServerCommand = c.ServerCommand;
        }
        
        /// <summary>
        /// Converts plain endpoint data. ServerStatus and ServerCommand keep their enum defaults.
        /// </summary>
        public ConnectivityServerConnectionData(EndpointConnectionData endpointConnectionData) : base(endpointConnectionData)
        {
        }

        /// <summary>
        /// Used by the serializers. It starts as an UnSet component named "Unset" until the real
        /// values are filled in.
        /// </summary>
        public ConnectivityServerConnectionData() : base(ComponentType.UnSet, "Unset")
        {
        }
    }
}
