/*
 * Defines four stage box settings types that each hold ADC, DAC or RENSAVIA pair arrays under a
 * common abstract base. The base registers every subtype with protobuf, so a base reference
 * serializes with its concrete type. Each constructor starts its arrays empty, so callers can
 * enumerate them without a null check.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
  /// <summary>
  /// Stage box settings holding RENSAVIA input and output pairs. Both arrays start empty rather than
  /// null.
  /// </summary>
  [DataContract]
  [ProtoContract]
  public class D3232Settings : StageBoxSettingsBase, IHasRensaviaInputPairSettings, IHasRensaviaOutputPairSettings
  {
    public D3232Settings()
    {
      // Array.Empty returns a cached zero-length array, which is shared safely because it holds
      // nothing.
      RensaviaInputs = Array.Empty<RensaviaInputPairSettings>();
      RensaviaOutputs = Array.Empty<RensaviaOutputPairSettings>();
    }
    [DataMember]
    [ProtoMember(1)]
    public RensaviaInputPairSettings[] RensaviaInputs { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public RensaviaOutputPairSettings[] RensaviaOutputs { get; set; }
  }

  [DataContract]
  [ProtoContract]
  public class Ml3232Settings : StageBoxSettingsBase, IHasAdcSettings, IHasDacSettings
  {
    /// <summary>
    /// Both arrays start empty, so callers see zero ADCs and DACs rather than null.
    /// </summary>
    public Ml3232Settings()
    {
      Adcs = Array.Empty<AdcSettings>();
      Dacs = Array.Empty<DacSettings>();
    }
    [DataMember]
    [ProtoMember(1)]
    public AdcSettings[] Adcs { get; set; }

    [DataMember]
    [ProtoMember(2)]
    public DacSettings[] Dacs { get; set; }
  }

  [DataContract]
  [ProtoContract]
  public class MlI32Settings : StageBoxSettingsBase, IHasAdcSettings
  {
    /// <summary>
    /// This type holds ADC settings only, so Adcs is the only array it starts empty.
    /// </summary>
    public MlI32Settings()
    {
      Adcs = Array.Empty<AdcSettings>();
    }

    [DataMember]
    [ProtoMember(1)]
    public AdcSettings[] Adcs { get; set; }
  }

  [DataContract]
  [ProtoContract]
  public class MlO32Settings : StageBoxSettingsBase, IHasDacSettings
  {
    /// <summary>
    /// This type holds DAC settings only, so Dacs is the only array it starts empty.
    /// </summary>
    public MlO32Settings()
    {
      Dacs = Array.Empty<DacSettings>();
    }

    [DataMember]
    [ProtoMember(1)]
    public DacSettings[] Dacs { get; set; }
  }

  /// <summary>
  /// The ProtoInclude tags 100 to 103 mark which subtype is on the wire. Each subtype's own fields
  /// are nested under its tag, so its member numbers starting at 1 do not clash.
  /// </summary>
  [DataContract]
  [ProtoContract]
  [ProtoInclude(100, typeof(D3232Settings))]
  [ProtoInclude(101, typeof(Ml3232Settings))]
  [ProtoInclude(102, typeof(MlI32Settings))]
  [ProtoInclude(103, typeof(MlO32Settings))]
  public abstract class StageBoxSettingsBase : DeviceSettings
  {
    protected StageBoxSettingsBase() { }
  }
}
