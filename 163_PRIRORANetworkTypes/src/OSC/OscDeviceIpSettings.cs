/*
 * Holds the connection settings of one OSC device for serialisation through DataContract and
 * protobuf-net. Unlike OscDeviceData, both ports are strings here, so text that is not a valid
 * number is carried unchanged.
 */
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OSC
{
    [DataContract]
    [ProtoContract]
    public class OscDeviceIpSettings
    {
        public OscDeviceIpSettings(int deviceIndex, int deviceDisplayIndex, string name, OscDeviceType deviceType, string ipAddress,
            string incomingPort, string hostRxPort, bool deviceEnabled)
        {
            DeviceIndex = deviceIndex;
            DeviceDisplayIndex = deviceDisplayIndex;
            Name = name;
            DeviceType = deviceType;
            IpAddress = ipAddress;
            IncomingPort = incomingPort;
            HostRxPort = hostRxPort;
            DeviceEnabled = deviceEnabled;
        }

        /// <summary>
        /// Parameterless constructor for serializers; every string member stays null until its
        /// value is read.
        /// </summary>
        public OscDeviceIpSettings()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string Name { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string IpAddress { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public string IncomingPort { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public string HostRxPort { get; private set; }

        [DataMember]
        [ProtoMember(5)]
        public OscDeviceType DeviceType { get; private set; }

        [DataMember]
        [ProtoMember(6)]
        public int DeviceIndex { get; private set; }

        [DataMember]
        [ProtoMember(7)]
        public bool DeviceEnabled { get; private set; }

        /// <summary>
        /// DeviceDisplayIndex is stored apart from DeviceIndex, so the display position can differ
        /// from the index.
        /// </summary>
        [DataMember]
        [ProtoMember(8)]
        public int DeviceDisplayIndex { get; private set; }
    }
}
