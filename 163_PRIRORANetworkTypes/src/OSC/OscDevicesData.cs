/*
 * Wraps the full set of OSC devices for serialisation and hands it to event handlers through
 * OscDevicesDataEventArgs. Both constructors store an empty array when no devices are given.
 */
using System;
using System.Runtime.Serialization;
using NetworkCommons;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OSC
{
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
        [ProtoMember(1)]
        public OscDeviceData[] OscDevices { get; private set; }
    }

    /// <summary>
    /// Not marked for serialisation; it only passes an OscDevicesData instance, as given, to event
    /// handlers.
    /// </summary>
    public class OscDevicesDataEventArgs : EventArgs
    {
        public OscDevicesDataEventArgs(OscDevicesData oscDevicesData)
        {
            OscDevicesData = oscDevicesData;
        }

        public OscDevicesData OscDevicesData { get; }
    }
}
