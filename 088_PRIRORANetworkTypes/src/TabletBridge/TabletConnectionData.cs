/*
 * Describes one tablet connection: status, instance id, tablet name, IP address text, status
 * message and endpoint machine name, each under a fixed protobuf tag.
 */
namespace PRIRORA.NetworkTypes.TabletBridge
{
    using System.Runtime.Serialization;
    using ProtoBuf;

    [DataContract]
    [ProtoContract]
    public class TabletConnectionData
    {
        /// <summary>
        /// Copies the six properties one by one; the strings are shared but immutable, so later
        /// changes to either object's properties do not affect the other, and a null argument
        /// throws NullReferenceException.
        /// </summary>
        public TabletConnectionData(TabletConnectionData tabletConnectionData)
        {
            this.ClientStatus = tabletConnectionData.ClientStatus;
            this.InstanceId = tabletConnectionData.InstanceId;
            this.TabletName = tabletConnectionData.TabletName;
            this.TabletIpAddress = tabletConnectionData.TabletIpAddress;
            this.StatusMessage = tabletConnectionData.StatusMessage;
            this.EndpointMachineName = tabletConnectionData.EndpointMachineName;
        }

        /// <summary>
        /// Leaves every property at its type default, so the strings start null.
        /// </summary>
        public TabletConnectionData()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public TabletConnectionStatus ClientStatus { get; set; }

        [DataMember]
        [ProtoMember(2)]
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
