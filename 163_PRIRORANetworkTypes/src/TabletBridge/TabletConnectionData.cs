/*
 * Describes one tablet connection: its TabletConnectionStatus, instance id, name, IP address,
 * status message and endpoint machine name, serialized under protobuf-net tags 1 to 6.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TabletBridge
{
    [ProtoContract]
    [DataContract]
    public class TabletConnectionData
    {
        /// <summary>
        /// Copies all six properties one by one and shares the immutable string references, so a
        /// property added later must be added here as well. A null source throws
        /// NullReferenceException.
        /// </summary>
        public TabletConnectionData(TabletConnectionData tabletConnectionData)
        {
            ClientStatus = tabletConnectionData.ClientStatus;
            InstanceId = tabletConnectionData.InstanceId;
            TabletName = tabletConnectionData.TabletName;
            TabletIpAddress = tabletConnectionData.TabletIpAddress;
            StatusMessage = tabletConnectionData.StatusMessage;
            EndpointMachineName = tabletConnectionData.EndpointMachineName;
        }

        public TabletConnectionData() { }

        [ProtoMember(1)]
        [DataMember]
        public TabletConnectionStatus ClientStatus { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public int InstanceId { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string TabletName { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public string TabletIpAddress { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public string StatusMessage { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public string EndpointMachineName { get; set; }
    }
}
