/*
 * Defines the serialisable data for OSC devices and their parameters, the wrappers and event
 * arguments that carry that data, and a cached list of soundscape mapping areas. Each data class
 * is marked for both DataContractSerializer and protobuf-net, and its properties are set only by
 * constructors or by deserialisation through private setters. OscDevicesData holds an array of
 * OscDeviceData, and each of those holds an array of OscDeviceParameterData. OscDeviceIpSettings
 * carries a device's network fields as text. The constructors replace null arrays with empty ones,
 * so consumers can iterate them without a null check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OSC
{
    /// <summary>
    /// Full description of one OSC device: its network endpoint, enable and echo flags, type,
    /// indices and parameter list. The ProtoMember numbers are the protobuf wire tags, so changing
    /// or reusing one breaks messages exchanged with existing peers.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class OscDeviceData
    {
        /// <summary>
        /// Serialisers use this constructor. It starts ParameterData as an empty array, so when
        /// this constructor runs, a message that carries no parameters still yields a non-null
        /// array.
        /// </summary>
        public OscDeviceData()
        {
            ParameterData = Array.Empty<OscDeviceParameterData>();
        }

        public OscDeviceData(string name, string ipAddress, int? incomingPort, int? hostRxPort, bool echoParametersToDevice, bool deviceEnabled, OscDeviceParameterData[] parameterData, OscDeviceType deviceType, int deviceIndex, int deviceDisplayIndex)
        {
            Name = name;
            IpAddress = ipAddress;
            IncomingPort = incomingPort;
            HostRxPort = hostRxPort;
            EchoParametersToDevice = echoParametersToDevice;
            // A null array is stored as the shared empty array, which keeps ParameterData
            // non-null. A non-null array is kept by reference.
            ParameterData = parameterData ?? Array.Empty<OscDeviceParameterData>();
            DeviceType = deviceType;
            DeviceIndex = deviceIndex;
            DeviceEnabled = deviceEnabled;
            DeviceDisplayIndex = deviceDisplayIndex;
        }

        [DataMember(Name = "Name")]
        [ProtoMember(1)] public string Name { get; private set; }

        [DataMember]
        [ProtoMember(2)] public string IpAddress { get; private set; }

        /// <summary>
        /// The ports are nullable, so a device may have no incoming port or host receive port set.
        /// </summary>
        [DataMember]
        [ProtoMember(3)] public int? IncomingPort { get; private set; }

        [DataMember]
        [ProtoMember(4)] public int? HostRxPort { get; private set; }

        [DataMember]
        [ProtoMember(5)] public OscDeviceParameterData[] ParameterData { get; private set; }

        [DataMember]
        [ProtoMember(6)] public OscDeviceType DeviceType { get; private set; }

        [DataMember]
        [ProtoMember(7)] public int DeviceIndex { get; private set; }

        [DataMember]
        [ProtoMember(8)] public bool EchoParametersToDevice { get; private set; }

        [DataMember]
        [ProtoMember(9)] public bool DeviceEnabled { get; private set; }

        [DataMember]
        [ProtoMember(10)] public int DeviceDisplayIndex { get; private set; }
    }

    /// <summary>
    /// Network settings for one device, without the parameter list or the echo flag. Both ports are
    /// strings, unlike the nullable ints in OscDeviceData, so this type does no parsing or range
    /// checking on them.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class OscDeviceIpSettings
    {
        public OscDeviceIpSettings(int deviceIndex, int deviceDisplayIndex, string name, OscDeviceType deviceType, string ipAddress, string incomingPort, string hostRxPort, bool deviceEnabled)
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

        public OscDeviceIpSettings()
        { }

        [DataMember(Name = "Name")]
        [ProtoMember(1)] public string Name { get; private set; }

        [DataMember]
        [ProtoMember(2)] public string IpAddress { get; private set; }

        [DataMember]
        [ProtoMember(3)] public string IncomingPort { get; private set; }

        [DataMember]
        [ProtoMember(4)] public string HostRxPort { get; private set; }

        [DataMember]
        [ProtoMember(5)] public OscDeviceType DeviceType { get; private set; }

        [DataMember]
        [ProtoMember(6)] public int DeviceIndex { get; private set; }

        [DataMember]
        [ProtoMember(7)] public bool DeviceEnabled { get; private set; }

        [DataMember]
        [ProtoMember(8)] public int DeviceDisplayIndex { get; private set; }
    }

    [DataContract]
    [ProtoContract]
    public class OscDeviceParameterData
    {
        private const int DefaultId = -1;

        /// <summary>
        /// Shared placeholder with an empty label and address, no parameter type, float data, no
        /// colour and the default id of -1. Because every setter is private, this class offers no
        /// way to alter it.
        /// </summary>
        public static OscDeviceParameterData Default { get; } = new OscDeviceParameterData(
            label: string.Empty,
            address: string.Empty,
            parameterType: ParameterType.None,
            dataType: OscDataType.FloatData,
            colour: LedColourType.NotSet,
            min: float.MinValue,
            max: float.MinValue,
            id: DefaultId);

        /// <summary>
        /// Min, max and id are optional; leaving them out gives a range of 0 to 0 and id -1.
        /// </summary>
        public OscDeviceParameterData(string label, string address, ParameterType parameterType, OscDataType dataType, LedColourType colour,
            float min = 0, float max = 0, int id = DefaultId)
        {
            Label = label;
            Address = address;
            Min = min;
            Max = max;
            ParameterType = parameterType;
            DataType = dataType;
            Colour = colour;
            Id = id;
        }

        public OscDeviceParameterData()
        { }

        [DataMember(Name = "Label")]
        [ProtoMember(1)] public string Label { get; private set; }

        [DataMember]
        [ProtoMember(2)] public string Address { get; private set; }

        [DataMember]
        [ProtoMember(3)] public float Min { get; private set; }

        [DataMember]
        [ProtoMember(4)] public float Max { get; private set; }

        [DataMember]
        [ProtoMember(5)] public int Id { get; private set; }

        [DataMember]
        [ProtoMember(6)] public ParameterType ParameterType { get; private set; }

        [DataMember]
        [ProtoMember(7)] public OscDataType DataType { get; private set; }

        [DataMember]
        [ProtoMember(8)] public LedColourType Colour { get; private set; }
    }

    /// <summary>
    /// Carries the whole device list as one serialisable message; both constructors make sure
    /// OscDevices is non-null.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class OscDevicesData
    {
        public OscDevicesData()
        {
            OscDevices = Array.Empty<OscDeviceData>();
        }

        public OscDevicesData(OscDeviceData[] oscDevices)
        {
            OscDevices = oscDevices ?? Array.Empty<OscDeviceData>();
        }

        [DataMember]
        [ProtoMember(1)] public OscDeviceData[] OscDevices { get; private set; }
    }

    /// <summary>
    /// Plain event arguments, not a data contract, for passing an OscDevicesData to in-process
    /// handlers. The reference is stored as given, including null.
    /// </summary>
    public class OscDevicesDataEventArgs : EventArgs
    {
        public OscDevicesDataEventArgs(OscDevicesData oscDevicesData)
        {
            OscDevicesData = oscDevicesData;
        }

        public OscDevicesData OscDevicesData { get; }
    }

    [DataContract]
    [ProtoContract]
    public class OscDevicesIpSettingsValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The settings list is exposed by reference and can change after construction, so the
        /// instance reports that it cannot be treated as immutable.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Stores the given list itself, so a null argument stays null here, while the
        /// parameterless constructor starts with an empty list.
        /// </summary>
        public OscDevicesIpSettingsValueEventArgs(List<OscDeviceIpSettings> deviceSettings)
        {
            DeviceSettings = deviceSettings;
        }

        public OscDevicesIpSettingsValueEventArgs()
        {
            DeviceSettings = new List<OscDeviceIpSettings>(0);
        }

        [DataMember]
        [ProtoMember(1)] public List<OscDeviceIpSettings> DeviceSettings { get; private set; }
    }

    public class OscDeviceTypeValueEventArgs : EnumValueEventArgs<OscDeviceType>
    {
        public OscDeviceTypeValueEventArgs(OscDeviceType deviceType) : base(deviceType)
        { }
    }

    [DataContract]
    [ProtoContract]
    public class OscParameterValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Reports false because holders of the stored array can still replace its elements.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        public OscParameterValueEventArgs(OscDeviceParameterData[] parameterData)
        {
            ParameterData = parameterData ?? Array.Empty<OscDeviceParameterData>();
        }

        public OscParameterValueEventArgs()
        {
            ParameterData = Array.Empty<OscDeviceParameterData>();
        }

        [DataMember]
        [ProtoMember(1)] public OscDeviceParameterData[] ParameterData { get; private set; }
    }

    /// <summary>
    /// Every DbSoundscapeMappingArea value except Invalid, gathered once by the static constructor
    /// before the first access.
    /// </summary>
    public static class AllValidDbSoundscapeMappingArea
    {
        public static IReadOnlyList<DbSoundscapeMappingArea> MappingAreas { get; }

        static AllValidDbSoundscapeMappingArea()
        {
            var list = new List<DbSoundscapeMappingArea>();

            // Enum.GetValues returns the values sorted by their underlying number, and
            // MappingAreas keeps that order. For example, an enum that declares Invalid and three
            // other members yields a three-element list.
            var allAreas = (DbSoundscapeMappingArea[])Enum.GetValues(typeof(DbSoundscapeMappingArea));

            foreach (var value in allAreas)
            {
                if (value == DbSoundscapeMappingArea.Invalid)
                {
                    continue;
                }

                list.Add(value);
            }

            MappingAreas = list;
        }
    }
}
