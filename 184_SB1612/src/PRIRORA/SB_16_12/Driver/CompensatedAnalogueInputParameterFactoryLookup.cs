/*
 * Maps each compensated analogue input parameter id to the factory type that builds it, in a
 * static dictionary that all instances share and that ParameterFactories returns. Compared with
 * the plain analogue input table it has no InputSource, no gain compensation resets and no
 * LatchOverload. Its input and output trim gains use plain GainParameterFactory instead of
 * CompensatingTrimGainParameterFactory, while the compensated gains still use
 * CompensatedGainParameterFactory.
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
  using OwnershipControl = TempestDante.IODevice.Ownership.Control;

  /// <summary>
  /// Parameter factories of the compensated analogue inputs.
  /// </summary>
  internal sealed class CompensatedAnalogueInputParameterFactoryLookup:
    ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
  {
    #region Data
    /// <summary>
    /// Each id may appear only once, because the collection initializer calls Add. A duplicate
    /// throws ArgumentException during static initialization, and the class then fails with
    /// TypeInitializationException on first use. LatchSolo is built by
    /// LatchingFlagDeviceParameter.Factory.
    /// </summary>
    private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> factories =
      new Dictionary<CompensatedAnalogueInputParameterId, Type>
      {
        { CompensatedAnalogueInputParameterId.Name, typeof(StringParameterFactory) },
        { CompensatedAnalogueInputParameterId.Label, typeof(StringParameterFactory) },
        { CompensatedAnalogueInputParameterId.ResetLabelMacro, typeof(Control.ResetLabelMacroDeviceParameter.Factory) },
        { CompensatedAnalogueInputParameterId.MeterInput, typeof(MeterSlotParameterFactory) },
        { CompensatedAnalogueInputParameterId.FaultTripFlag, typeof(SignalOverloadFlagParameterFactory) },
        { CompensatedAnalogueInputParameterId.HardwareMute, typeof(SwitchParameterFactory) },
        { CompensatedAnalogueInputParameterId.NominalInputLevel, typeof(Control.AnalogueInputModeDeviceParameter.ParameterFactory) },
        { CompensatedAnalogueInputParameterId.InputGain, typeof(GainParameterFactory) },
        { CompensatedAnalogueInputParameterId.OutputGain, typeof(GainParameterFactory) },
        { CompensatedAnalogueInputParameterId.OutputPhaseInvert, typeof(SwitchParameterFactory) },
        { CompensatedAnalogueInputParameterId.OutputSubwooferEnable, typeof(SwitchParameterFactory) },
        { CompensatedAnalogueInputParameterId.PortPatching, typeof(SwitchParameterFactory) },
        { CompensatedAnalogueInputParameterId.OwnerName, typeof(OwnershipControl.OwnerNameDeviceParameter.Factory) },
        { CompensatedAnalogueInputParameterId.LocalOwnershipState, typeof(OwnershipControl.LocalOwnershipStateDeviceParameter.Factory) },
        { CompensatedAnalogueInputParameterId.CompensatedInputGain, typeof(CompensatedGainParameterFactory) },
        { CompensatedAnalogueInputParameterId.InputTrimGain, typeof(GainParameterFactory) },
        { CompensatedAnalogueInputParameterId.CompensatedOutputGain, typeof(CompensatedGainParameterFactory) },
        { CompensatedAnalogueInputParameterId.OutputTrimGain, typeof(GainParameterFactory) },
        { CompensatedAnalogueInputParameterId.LatchSolo, typeof(Control.LatchingFlagDeviceParameter.Factory) },
      };
    #endregion


    protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories
    {
      // Hands out the same static dictionary on every call, so callers share it instead of getting
      // a copy.
      get { return factories; }
    }
  }
}
