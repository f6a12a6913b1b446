/*
 * Event value that carries an array of OSC parameter definitions, serialised through DataContract
 * and protobuf-net.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkCommons;
using NetworkTypes;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.OSC
{
    [DataContract]
    [ProtoContract]
    public class OscParameterValueEventArgs : ValueEventArgs
    {
        public OscParameterValueEventArgs(OscDeviceParameterData[] parameterData)
        {
            // Both constructors store an empty array instead of null, so handlers can loop over it
            // without a null check.
            ParameterData = parameterData ?? Array.Empty<OscDeviceParameterData>();
        }

        public OscParameterValueEventArgs()
        {
            ParameterData = Array.Empty<OscDeviceParameterData>();
        }

        [DataMember]
        [ProtoMember(1)]
        public OscDeviceParameterData[] ParameterData { get; private set; }
    }
}
