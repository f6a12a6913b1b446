/*
 * Maps each analogue input and analogue output parameter ID to the factory type that builds that
 * parameter. There are two lookup classes, one for each ID enum. Both are exported through MEF
 * under the same non-generic ParameterFactoryLookup contract, so the container can gather them
 * together. The Shared creation policy gives one instance of each per container. Each class keeps
 * a static dictionary and hands it to its generic base through the ParameterFactories override.
 */
namespace PRIRORA.SB_32_24.Driver {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;

  using PRIRORA.IODevice.Control;
  using PRIRORA.SB_32_24.Driver.Construction;
  using PRIRORA.Severity;
  using PRIRORA.PriroraConstructs.PriroraMonitorComponents;
  using PRIRORA.TempestDante.IODevice.Construction;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.TempestDante.IODevice.Ownership.Control;

  /// <summary>
  /// The export uses the non-generic contract rather than the closed generic type, so this lookup
  /// is found alongside every other ParameterFactoryLookup export.
  /// </summary>
  [Export(typeof(ParameterFactoryLookup))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class AnalogueInputChannelDriverParameterFactories :
    IODevice.Control.ParameterFactoryLookup<AnalogueInputParameterId> {
    /// <summary>
    /// Several IDs share a factory type. InputName and Label both use the string factory, and Gain
    /// and Trim both use GainParameterFactory. SignalOverloadFlag, Phantom, Pad and Filter all use
    /// the switch factory, and ClipSafe and UpdateCompensatedGains both use the latching flag
    /// factory. The compensation entries come as two parallel triples:
    /// CompensatedGain/CompensateTrim/CompensateGainResetSwitch and
    /// CompensatedTrim/CompensateTrimTrim/CompensateTrimResetSwitch. Because this is an index
    /// initializer, a repeated key would quietly replace the earlier entry rather than throw. An ID
    /// left out of the table has no factory in this lookup.
    /// </summary>
    private static readonly Dictionary<AnalogueInputParameterId, Type> _analogueInputChannelDriverParameterFactories =
      new Dictionary<AnalogueInputParameterId, Type>() {
                                                         [AnalogueInputParameterId.InputName] =
                                                           typeof(StringParameterFactory),
                                                         [AnalogueInputParameterId.Label] =
                                                           typeof(StringParameterFactory),
                                                         [AnalogueInputParameterId.Rgb] =
                                                           typeof(MeterSlotParameterFactory),
                                                         [AnalogueInputParameterId.SignalOverloadFlag] =
                                                           typeof(SwitchParameterFactory),
                                                         [AnalogueInputParameterId.Mode] =
                                                           typeof(AnalogueInputModeDeviceParameter.
                                                                    ParameterFactory),
                                                         [AnalogueInputParameterId.Gain] = typeof(GainParameterFactory),
                                                         [AnalogueInputParameterId.Trim] = typeof(GainParameterFactory),
                                                         [AnalogueInputParameterId.Phantom] =
                                                           typeof(SwitchParameterFactory),
                                                         [AnalogueInputParameterId.Pad] = typeof(SwitchParameterFactory),
                                                         [AnalogueInputParameterId.Filter] =
                                                           typeof(SwitchParameterFactory),
                                                         [AnalogueInputParameterId.RemapOwnerName] =
                                                           typeof(OwnerNameDeviceParameter.Factory),
                                                         [AnalogueInputParameterId.RemapOwnerState] =
                                                           typeof(LocalOwnershipStateDeviceParameter.
                                                                    Factory),
                                                         [AnalogueInputParameterId.CompensatedGain] =
                                                           typeof(CompensatedGainParameterFactory),
                                                         [AnalogueInputParameterId.CompensateTrim] =
                                                           typeof(CompensatingTrimGainParameterFactory),
                                                         [AnalogueInputParameterId.CompensateGainResetSwitch] =
                                                           typeof(ResetGainCompensationDeviceParameterFactory),
                                                         [AnalogueInputParameterId.CompensatedTrim] =
                                                           typeof(CompensatedGainParameterFactory),
                                                         [AnalogueInputParameterId.CompensateTrimTrim] =
                                                           typeof(CompensatingTrimGainParameterFactory),
                                                         [AnalogueInputParameterId.CompensateTrimResetSwitch] =
                                                           typeof(
                                                             ResetGainCompensationDeviceParameterFactory),
                                                         [AnalogueInputParameterId.UpdateCompensatedGains] =
                                                           typeof(LatchingFlagDeviceParameter.Factory),
                                                         [AnalogueInputParameterId.ClipSafe] =
                                                           typeof(LatchingFlagDeviceParameter.Factory)
                                                       };

    /// <summary>
    /// The static dictionary itself is returned, not a copy, so every instance and every caller
    /// sees the same table.
    /// </summary>
    protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories {
      get {
        return _analogueInputChannelDriverParameterFactories;
      }
    }
  }

  /// <summary>
  /// The output lookup is exported and shared in the same way as the input one, with its own table
  /// keyed by AnalogueOutputParameterId.
  /// </summary>
  [Export(typeof(ParameterFactoryLookup))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class
    AnalogueOutputChannelDriverParameterFactories :
      IODevice.Control.ParameterFactoryLookup<AnalogueOutputParameterId> {
    /// <summary>
    /// This table has five entries. Here SignalOverloadFlag gets the dedicated
    /// SignalOverloadFlagParameterFactory, whereas the input table builds it with
    /// SwitchParameterFactory.
    /// </summary>
    private static readonly Dictionary<AnalogueOutputParameterId, Type> _analogueOutputChannelDriverParameterFactories
      =
      new Dictionary<AnalogueOutputParameterId, Type>() {
                                                          [AnalogueOutputParameterId.OutputName] =
                                                            typeof(StringParameterFactory),
                                                          [AnalogueOutputParameterId.Label] =
                                                            typeof(StringParameterFactory),
                                                          [AnalogueOutputParameterId.Rgb] =
                                                            typeof(MeterSlotParameterFactory),
                                                          [AnalogueOutputParameterId.SignalOverloadFlag] =
                                                            typeof(SignalOverloadFlagParameterFactory),
                                                          [AnalogueOutputParameterId.Squashed] =
                                                            typeof(SwitchParameterFactory)
                                                        };

    protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories {
      get {
        return _analogueOutputChannelDriverParameterFactories;
      }
    }
  }
}
