/*
 * Maps the six analogue output parameter ids to the factory types that build them and exposes the
 * map through ParameterFactories. The entries match the first six of the analogue input table
 * (naming, labelling, metering, fault trip and hardware mute), with no gain, patching or ownership
 * entries.
 */
namespace PRIRORA.SB_16_12.Driver
{
  using System;
  using System.Collections.Generic;
  using PRIRORA.IODevice.Control;
  using SolraLor.Domains;
  using TempestDante.IODevice;
  using TempestDante.IODevice.Construction;
  using Control = TempestDante.IODevice.Control;

  /// <summary>
  /// Parameter factories of the analogue outputs.
  /// </summary>
  internal sealed class AnalogueOutputParameterFactoryLookup:
    ParameterFactoryLookup<AnalogueOutputParameterId>
  {
    #region Data
    private static readonly Dictionary<AnalogueOutputParameterId, Type> factories =
      new Dictionary<AnalogueOutputParameterId, Type>
      {
        { AnalogueOutputParameterId.Name, typeof(StringParameterFactory) },
        { AnalogueOutputParameterId.Label, typeof(StringParameterFactory) },
        { AnalogueOutputParameterId.ResetLabelMacro, typeof(Control.ResetLabelMacroDeviceParameter.Factory) },
        { AnalogueOutputParameterId.MeterInput, typeof(MeterSlotParameterFactory) },
        { AnalogueOutputParameterId.FaultTripFlag, typeof(SignalOverloadFlagParameterFactory) },
        { AnalogueOutputParameterId.HardwareMute, typeof(SwitchParameterFactory) },
      };
    #endregion


    protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
    {
      // The one static dictionary is handed out on each call and is shared by all instances.
      get { return factories; }
    }
  }
}
