/*
 * Holds the parameter factory tables for analogue inputs, analogue outputs, channel-switch inputs
 * and compensated analogue inputs. Each class returns a static dictionary from ParameterFactories
 * that maps each id to the factory type for that parameter, so all instances of a class share one
 * map. A duplicate key fails when the class is first initialised. The channel tables share a core
 * of channel, label, reset-label, meter-slot, overload and clear-overload entries. The two input
 * tables add mode, gain, compensation and ownership entries, and differ in how compensating trim
 * gains and overload flags are built.
 */
#region Imports

using System;
using System.Collections.Generic;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Parameter;

#endregion

namespace SB_16_12.Driver
{
  /// <summary>
  /// Table for AnalogueInputParameterId, with 23 entries. Beyond the compensated table it has
  /// ResetId, both reset-gain-compensation ids and separate RENSAVIA and analogue latching overload
  /// flags. It also builds compensating trim gains with CompensatingTrimGainParameterFactory.
  /// </summary>
  internal sealed class AnalogueInputParameterFactories : ParameterFactoryLookup<AnalogueInputParameterId>
  {
    #region Factories

    /// <summary>
    /// The RENSAVIA and analogue paths each have a parallel set of gain, compensation, reset and
    /// latching overload-flag entries. Keep the pairs in step when adding ids. A duplicate key
    /// would throw during type initialisation.
    /// </summary>
    private static readonly Dictionary<AnalogueInputParameterId, Type> factories =
      new Dictionary<AnalogueInputParameterId, Type>
      {
        {AnalogueInputParameterId.Channel, typeof(StringParameterFactory)},
        {AnalogueInputParameterId.ChannelLabel, typeof(StringParameterFactory)},
        {AnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
        {AnalogueInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory)},
        {AnalogueInputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
        {AnalogueInputParameterId.ClearOverload, typeof(SwitchParameterFactory)},
        {AnalogueInputParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)},
        {AnalogueInputParameterId.RensaviaGain, typeof(GainParameterFactory)},
        {AnalogueInputParameterId.AnalogueGain, typeof(GainParameterFactory)},
        {AnalogueInputParameterId.RensaviaGainCompensation, typeof(SwitchParameterFactory)},
        {AnalogueInputParameterId.AnalogueGainCompensation, typeof(SwitchParameterFactory)},
        {AnalogueInputParameterId.ResetId, typeof(IntParameterFactory)},
        {AnalogueInputParameterId.CompensatedTrimGain, typeof(SwitchParameterFactory)},
        {AnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
        {AnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
        {AnalogueInputParameterId.RensaviaCompensatedGain, typeof(CompensatedGainParameterFactory)},
        {AnalogueInputParameterId.RensaviaCompensatingTrimGain, typeof(CompensatingTrimGainParameterFactory)},
        {AnalogueInputParameterId.RensaviaResetGainCompensationId, typeof(ResetGainCompensationDeviceParameterFactory)},
        {AnalogueInputParameterId.AnalogueCompensatedGain, typeof(CompensatedGainParameterFactory)},
        {AnalogueInputParameterId.AnalogueCompensatingTrimGain, typeof(CompensatingTrimGainParameterFactory)},
        {AnalogueInputParameterId.AnalogueResetGainCompensationId, typeof(ResetGainCompensationDeviceParameterFactory)},
        {AnalogueInputParameterId.RensaviaOverloadFlag, typeof(LatchingFlagDeviceParameter.Factory)},
        {AnalogueInputParameterId.AnalogueOverloadFlag, typeof(LatchingFlagDeviceParameter.Factory)}
      };

    #endregion

    #region ParameterFactoryLookup<AnalogueInputParameterId> Members

    /// <summary>
    /// Returns the same static dictionary on every call, so any change made through it is seen by
    /// all instances.
    /// </summary>
    protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
    {
      get { return factories; }
    }

    #endregion
  }

  /// <summary>
  /// Output table holding only the six shared channel entries, with no mode, gain, compensation or
  /// ownership parameters.
  /// </summary>
  internal sealed class AnalogueOutputParameterFactories : ParameterFactoryLookup<AnalogueOutputParameterId>
  {
    #region Factories

    /// <summary>
    /// Channel and ChannelLabel are both string parameters, and ClearOverload is a switch, matching
    /// the input tables.
    /// </summary>
    private static readonly Dictionary<AnalogueOutputParameterId, Type> factories =
      new Dictionary<AnalogueOutputParameterId, Type>
      {
        {AnalogueOutputParameterId.Channel, typeof(StringParameterFactory)},
        {AnalogueOutputParameterId.ChannelLabel, typeof(StringParameterFactory)},
        {AnalogueOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
        {AnalogueOutputParameterId.MeterSlot, typeof(MeterSlotParameterFactory)},
        {AnalogueOutputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
        {AnalogueOutputParameterId.ClearOverload, typeof(SwitchParameterFactory)}
      };

    #endregion

    #region ParameterFactoryLookup<AnalogueOutputParameterId> Members

    /// <summary>
    /// Returns the shared static map; no per-instance copy is made.
    /// </summary>
    protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
    {
      get { return factories; }
    }

    #endregion
  }

  /// <summary>
  /// Channel-switch inputs have a single parameter. Here ResetLabel is built by
  /// SwitchParameterFactory, not by the ResetLabelMacroDeviceParameter.Factory that the channel
  /// tables use for their ResetLabel.
  /// </summary>
  internal sealed class ChannelSwitchInputParameterFactories : ParameterFactoryLookup<ChannelSwitchInputParameterId>
  {
    #region Factories

    private static readonly Dictionary<ChannelSwitchInputParameterId, Type> factories =
      new Dictionary<ChannelSwitchInputParameterId, Type>
      {
        {ChannelSwitchInputParameterId.ResetLabel, typeof(SwitchParameterFactory)},
      };

    #endregion

    #region ParameterFactoryLookup Members

    /// <summary>
    /// Returns the one-entry static map shared by all instances.
    /// </summary>
    protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories
    {
      get { return factories; }
    }

    #endregion
  }

  /// <summary>
  /// This is the parameter set for compensated analogue inputs, the channel type used by the B
  /// driver. Unlike AnalogueInputParameterFactories, the compensating trim gains here use the plain
  /// gain factory. It also has no reset-compensation ids and a single OverloadFlag in place of the
  /// RENSAVIA and analogue pair.
  /// </summary>
  internal sealed class CompensatedAnalogueInputParameterFactories : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
  {
    #region Factories

    /// <summary>
    /// Has 19 entries: the 23 of the plain input table, minus ResetId, the two
    /// reset-gain-compensation ids and the two per-path overload flags (23 - 5 = 18), plus the
    /// single OverloadFlag. Both compensated gains still use CompensatedGainParameterFactory.
    /// </summary>
    private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> factories =
      new Dictionary<CompensatedAnalogueInputParameterId, Type>
      {
        {CompensatedAnalogueInputParameterId.Channel, typeof(StringParameterFactory)},
        {CompensatedAnalogueInputParameterId.ChannelLabel, typeof(StringParameterFactory)},
        {CompensatedAnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
        {CompensatedAnalogueInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory)},
        {CompensatedAnalogueInputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
        {CompensatedAnalogueInputParameterId.ClearOverload, typeof(SwitchParameterFactory)},
        {CompensatedAnalogueInputParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)},
        {CompensatedAnalogueInputParameterId.RensaviaGain, typeof(GainParameterFactory)},
        {CompensatedAnalogueInputParameterId.AnalogueGain, typeof(GainParameterFactory)},
        {CompensatedAnalogueInputParameterId.RensaviaGainCompensation, typeof(SwitchParameterFactory)},
        {CompensatedAnalogueInputParameterId.AnalogueGainCompensation, typeof(SwitchParameterFactory)},
        {CompensatedAnalogueInputParameterId.CompensatedTrimGain, typeof(SwitchParameterFactory)},
        {CompensatedAnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
        {CompensatedAnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
        {CompensatedAnalogueInputParameterId.RensaviaCompensatedGain, typeof(CompensatedGainParameterFactory)},
        {CompensatedAnalogueInputParameterId.RensaviaCompensatingTrimGain, typeof(GainParameterFactory)},
        {CompensatedAnalogueInputParameterId.AnalogueCompensatedGain, typeof(CompensatedGainParameterFactory)},
        {CompensatedAnalogueInputParameterId.AnalogueCompensatingTrimGain, typeof(GainParameterFactory)},
        {CompensatedAnalogueInputParameterId.OverloadFlag, typeof(LatchingFlagDeviceParameter.Factory)}
      };

    #endregion

    #region ParameterFactoryLookup<CompensatedAnalogueInputParameterId> Members

    /// <summary>
    /// Returns the shared static map. A CompensatedAnalogueInputParameterId missing from it has no
    /// factory entry here.
    /// </summary>
    protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories
    {
      get { return factories; }
    }

    #endregion
  }
}
