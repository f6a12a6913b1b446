/*
 * Maps every analogue input parameter id to the factory type that builds that parameter, and hands
 * the map to the ParameterFactoryLookup base through the ParameterFactories override. The table is
 * a static dictionary filled once by a collection initializer, so all instances share one map.
 * Compared with the compensated input table it also has InputSource, the two gain compensation
 * resets and LatchOverload, and its trim gains use CompensatingTrimGainParameterFactory.
 */
namespace PRIRORA.SB_16_12.Driver
{
  using System;
  using System.Collections.Generic;
  using Construction;
  using PRIRORA.IODevice.Control;
  using SolraLor.Domains;
  using TempestDante.IODevice;
  using TempestDante.IODevice.Construction;
  using Control = TempestDante.IODevice.Control;
  using OwnershipControl = TempestDante.IODevice.Ownership.Control;

  /// <summary>
  /// Parameter factories of the analogue inputs.
  /// </summary>
  internal sealed class AnalogueInputParameterFactoryLookup:
    ParameterFactoryLookup<AnalogueInputParameterId>
  {
    #region Data
    /// <summary>
    /// Several ids share one factory type, such as Name and Label with StringParameterFactory or
    /// the input and output gains with GainParameterFactory, because the key is the id, not the
    /// type. The initializer calls Add for each entry, so a repeated id throws ArgumentException
    /// while the static field is set up, which surfaces as a TypeInitializationException the first
    /// time the class is used.
    /// </summary>
    private static readonly Dictionary<AnalogueInputParameterId, Type> factories =
      new Dictionary<AnalogueInputParameterId, Type>
      {
        { AnalogueInputParameterId.Name, typeof(StringParameterFactory) },
        { AnalogueInputParameterId.Label, typeof(StringParameterFactory) },
        { AnalogueInputParameterId.ResetLabelMacro, typeof(Control.ResetLabelMacroDeviceParameter.Factory) },
        { AnalogueInputParameterId.MeterInput, typeof(MeterSlotParameterFactory) },
        { AnalogueInputParameterId.FaultTripFlag, typeof(SignalOverloadFlagParameterFactory) },
        { AnalogueInputParameterId.HardwareMute, typeof(SwitchParameterFactory) },
        { AnalogueInputParameterId.NominalInputLevel, typeof(Control.AnalogueInputModeDeviceParameter.ParameterFactory) },
        { AnalogueInputParameterId.InputGain, typeof(GainParameterFactory) },
        { AnalogueInputParameterId.OutputGain, typeof(GainParameterFactory) },
        { AnalogueInputParameterId.OutputPhaseInvert, typeof(SwitchParameterFactory) },
        { AnalogueInputParameterId.OutputSubwooferEnable, typeof(SwitchParameterFactory) },
        { AnalogueInputParameterId.InputSource, typeof(IntParameterFactory) },
        { AnalogueInputParameterId.PortPatching, typeof(SwitchParameterFactory) },
        { AnalogueInputParameterId.OwnerName, typeof(OwnershipControl.OwnerNameDeviceParameter.Factory) },
        { AnalogueInputParameterId.LocalOwnershipState, typeof(OwnershipControl.LocalOwnershipStateDeviceParameter.Factory) },
        { AnalogueInputParameterId.CompensatedInputGain, typeof(CompensatedGainParameterFactory) },
        { AnalogueInputParameterId.InputTrimGain, typeof(CompensatingTrimGainParameterFactory) },
        { AnalogueInputParameterId.ResetInputGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
        { AnalogueInputParameterId.CompensatedOutputGain, typeof(CompensatedGainParameterFactory) },
        { AnalogueInputParameterId.OutputTrimGain, typeof(CompensatingTrimGainParameterFactory) },
        { AnalogueInputParameterId.ResetOutputGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
        { AnalogueInputParameterId.LatchSolo, typeof(Control.LatchingFlagDeviceParameter.Factory) },
        { AnalogueInputParameterId.LatchOverload, typeof(Control.LatchingFlagDeviceParameter.Factory) },
      };
    #endregion


    /// <summary>
    /// Returns the same static dictionary on every call, so any change made through it shows up for
    /// every instance.
    /// </summary>
    protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
    {
      get { return factories; }
    }
  }
}
