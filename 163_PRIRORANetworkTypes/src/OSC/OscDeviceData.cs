/*
 * Carries one OSC device's network settings, enable flags, ordering indexes and parameter list as
 * a DataContract and protobuf-net message. Both constructors leave ParameterData as an empty array
 * rather than null. The deserialising callback sets EchoParametersToDevice before stored members
 * are applied.
 */
using System;
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.OSC
{
    [DataContract]
    [ProtoContract]
    public class OscDeviceData
    {
        public OscDeviceData()
        {
            ParameterData = Array.Empty<OscDeviceParameterData>();
        }

        public OscDeviceData(string name, string ipAddress, int? incomingPort, int? hostRxPort, bool echoParametersToDevice,
            bool deviceEnabled, OscDeviceParameterData[] parameterData, OscDeviceType deviceType, int deviceIndex,
            int deviceDisplayIndex)
        {
            Name = name;
            IpAddress = ipAddress;
            IncomingPort = incomingPort;
            HostRxPort = hostRxPort;
            EchoParametersToDevice = echoParametersToDevice;
            // A null array from the caller becomes an empty one, so readers can loop over
            // ParameterData without a null check.
            ParameterData = parameterData ?? Array.Empty<OscDeviceParameterData>();
            DeviceType = deviceType;
            DeviceIndex = deviceIndex;
            DeviceEnabled = deviceEnabled;
            DeviceDisplayIndex = deviceDisplayIndex;
        }

        /// <summary>
        /// Runs before member values are read, so a payload that lacks EchoParametersToDevice
        /// leaves it true instead of the bool default false.
        /// </summary>
        [OnDeserializing]
        internal void DeserialisingHandler(StreamingContext context)
        {
            EchoParametersToDevice = true;
        }

        [DataMember]
        [ProtoMember(1)]
        public string Name { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public string IpAddress { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public int? IncomingPort { get; private set; }

        [DataMember]
        [ProtoMember(4)]
        public int? HostRxPort { get; private set; }

        [DataMember]
        [ProtoMember(5)]
        public OscDeviceParameterData[] ParameterData { get; private set; }

        [DataMember]
        [ProtoMember(6)]
        public OscDeviceType DeviceType { get; private set; }

        [DataMember]
        [ProtoMember(7)]
        public int DeviceIndex { get; private set; }

        [DataMember]
        [ProtoMember(8, IsRequired = true)]
        public bool EchoParametersToDevice { get; private set; }

        [DataMember]
        [ProtoMember(9)]
        public bool DeviceEnabled { get; private set; }

        [DataMember]
        [ProtoMember(10)]
        public int DeviceDisplayIndex { get; private set; }
    }
}
