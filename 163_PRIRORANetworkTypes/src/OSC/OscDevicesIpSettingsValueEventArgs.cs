/*
 * Event value that carries the IP settings of several OSC devices as one serialisable list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.NetworkCommons;
using NetworkTypes;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OSC
{
    [DataContract]
    [ProtoContract]
    public class OscDevicesIpSettingsValueEventArgs : ValueEventArgs
    {
        public OscDevicesIpSettingsValueEventArgs(List<OscDeviceIpSettings> deviceSettings)
        {
            // The list is stored as passed, including null; only the parameterless constructor
            // supplies an empty list.
            DeviceSettings = deviceSettings;
        }

        public OscDevicesIpSettingsValueEventArgs()
        {
            DeviceSettings = new List<OscDeviceIpSettings>(0);
        }

        [DataMember]
        [ProtoMember(1)]
        public List<OscDeviceIpSettings> DeviceSettings { get; private set; }
    }
}
