/*
 * Describes a device session through name, address, channel count, sample rate, clock domain and
 * destination addresses. It also provides an event argument that carries a list of these
 * descriptions, each paired with an integer. Both types serialize under data contract and
 * protobuf. Their private constructors let serializers build empty instances that are then filled
 * through the private setters.
 */
using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;
using System;

namespace PRIRORA.NetworkTypes.IODevice
{
  [DataContract]
  [ProtoContract]
  public class SdpDeviceInformation
  {    
    /// <summary>
    /// Sets every field, including both destination addresses.
    /// </summary>
    public SdpDeviceInformation(string name, string sessionInformation, string sessionAddress, string sessionId, ushort sessionNumChannels, uint sessionSampleRate, string sessionClockDomain, string primaryDestinationAddress, string secondaryDestinationAddress)
    {
      Name = name;
      SessionInformation = sessionInformation;
      SessionAddress = sessionAddress;
      SessionId = sessionId;
      SessionNumChannels = sessionNumChannels;
      SessionSampleRate = sessionSampleRate;
      SessionClockDomain = sessionClockDomain;
      PrimaryDestinationAddress = primaryDestinationAddress;
      SecondaryDestinationAddress = secondaryDestinationAddress;
    }
    /// <summary>
    /// Only Name is set. The other strings stay empty and the channel count and sample rate stay
    /// zero.
    /// </summary>
    public SdpDeviceInformation(string name)
    {
      Name = name;
    }
    private SdpDeviceInformation()
    {

    }

    /// <summary>
    /// Auto-properties have private setters, so only this class and the serializers can fill them.
    /// </summary>
    [DataMember]
    [ProtoMember(1)]
    public string Name { get; private set; } = string.Empty;

    /// <summary>
    /// The string initializers make unset text read as empty rather than null. The protobuf numbers
    /// 1 to 9 are the wire tags, and changing one breaks data already written.
    /// </summary>
    [DataMember]
    [ProtoMember(2)]
    public string SessionInformation { get; private set; } = string.Empty;

    [DataMember]
    [ProtoMember(3)]
    public string SessionAddress { get; private set; } = string.Empty;

    [DataMember]
    [ProtoMember(4)]
    public string SessionId { get; private set; } = string.Empty;

    [DataMember]
    [ProtoMember(5)]
    public ushort SessionNumChannels { get; private set; }

    [DataMember]
    [ProtoMember(6)]
    public uint SessionSampleRate { get; private set; }

    [DataMember]
    [ProtoMember(7)]
    public string SessionClockDomain { get; private set; } = string.Empty;

    [DataMember]
    [ProtoMember(8)]
    public string PrimaryDestinationAddress { get; private set; } = string.Empty;

    [DataMember]
    [ProtoMember(9)]
    public string SecondaryDestinationAddress { get; private set; } = string.Empty;
  }

  [DataContract]
  [ProtoContract]
  public class SdpDeviceListValueEventArgs : ValueEventArgs
  {
    /// <summary>
    /// The shared Empty instance holds a null list rather than an empty one.
    /// </summary>
    public static readonly SdpDeviceListValueEventArgs Empty = new SdpDeviceListValueEventArgs();
    public SdpDeviceListValueEventArgs(List<Tuple<int, SdpDeviceInformation>> sdpDeviceInformation)
    {
      SdpDeviceInformationValue = sdpDeviceInformation;
    }
    private SdpDeviceListValueEventArgs()
    {
      SdpDeviceInformationValue = null;
    }

    [DataMember]
    [ProtoMember(1)]
    public List<Tuple<int, SdpDeviceInformation>> SdpDeviceInformationValue { get; private set; }
  }
}
