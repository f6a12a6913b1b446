/*
 * Maps parameter ids to factory types for each kind of device IO: Dante modules with Src,
 * diagnostic events, analogue inputs and outputs, channel switch inputs and compensated analogue
 * inputs. Each class holds one static dictionary built at type initialisation and returns it from
 * the ParameterFactories override that ParameterFactoryLookup requires. The tables store types,
 * not instances, and many ids share one factory type, such as SwitchParameterFactory for every
 * on/off setting listed. An id that is absent from a table simply has no factory in it.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver.Construction;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Unlike the other lookups here, this class is not sealed, so it can be derived from.
    /// </summary>
    internal class DanteModuleWithSrcParameterFactories : ParameterFactoryLookup<DanteModuleWithSrcParameterId>
    {
        /// <summary>
        /// Holds only the two phantom power switches, IN and OUT; the collection initializer calls
        /// Add, so a repeated key throws during type initialisation and leaves the class unusable.
        /// </summary>
        private static readonly Dictionary<DanteModuleWithSrcParameterId, Type> Factories = new Dictionary<DanteModuleWithSrcParameterId, Type>
        {
            { DanteModuleWithSrcParameterId.VarInputMonitoringPhantomPowerIN, typeof(SwitchParameterFactory) },
            { DanteModuleWithSrcParameterId.VarInputMonitoringPhantomPowerOUT, typeof(SwitchParameterFactory) }
        };

        /// <summary>
        /// Returns the one shared static instance, not a copy, so every instance of this lookup
        /// sees the same table.
        /// </summary>
        protected override Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactories => Factories;
    }

    internal sealed class DiagnosticEventParameterFactories : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// A single entry: DiscontinuousData is produced by the nested
        /// EventCountDeviceParameter.Factory.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> Factories = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.DiscontinuousData, typeof(EventCountDeviceParameter.Factory) }
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => Factories;
    }

    internal sealed class AnalogueInputParameterFactories : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Largest table here: labels use StringParameterFactory, on/off settings use
        /// SwitchParameterFactory, and the Agp and Network groups each pair a compensated gain with
        /// a compensating trim gain and a reset of the compensation. Clipped and ClipHold share
        /// LatchingFlagDeviceParameter.Factory, and VarSyncInputIndex is the only integer
        /// parameter.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> Factories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.Name, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.CurrentAlias, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.ResetLabelMacroDeviceParameter, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputParameterId.MeterSlotParameter, typeof(MeterSlotParameterFactory) },
            { AnalogueInputParameterId.SignalOverloadFlagParameter, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputParameterId.INT, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.CurrentAnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputParameterId.VarMasterGain, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.Gain, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.Phantom48Enabled, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.Muted, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.VarSyncInputIndex, typeof(IntParameterFactory) },
            { AnalogueInputParameterId.VarMasterLinkedGain, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.CurrentEdController, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.LocalOwnershipControl, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputParameterId.VarAgpCompGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.VarAgpTrimGain, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.VarAgpResetGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.VarNetworkCompGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.VarNetworkTrimGain, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.VarNetworkResetGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.Clipped, typeof(LatchingFlagDeviceParameter.Factory) },
            { AnalogueInputParameterId.ClipHold, typeof(LatchingFlagDeviceParameter.Factory) }
        };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => Factories;
    }

    internal sealed class AnalogueOutputParameterFactories : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// A subset of the input table with six entries: labels, meter slot, overload flag and
        /// mute, with no gain, phantom power or ownership parameters.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> Factories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.Name, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.CurrentAlias, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.ResetLabelMacroDeviceParameter, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueOutputParameterId.MeterSlotParameter, typeof(MeterSlotParameterFactory) },
            { AnalogueOutputParameterId.SignalOverloadFlagParameter, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueOutputParameterId.Muted, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => Factories;
    }

    internal sealed class ChannelSwitchInputParameterFactories : ParameterFactoryLookup<ChannelSwitchInputParameterId>
    {
        /// <summary>
        /// Both switch-input parameters, channel mapping and bypass mode, are plain switches.
        /// </summary>
        private static readonly Dictionary<ChannelSwitchInputParameterId, Type> Factories = new Dictionary<ChannelSwitchInputParameterId, Type>
        {
            { ChannelSwitchInputParameterId.VarChannelMapping, typeof(SwitchParameterFactory) },
            { ChannelSwitchInputParameterId.VarChannelBypassMode, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories => Factories;
    }

    internal sealed class CompensatedAnalogueInputParameterFactories : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        /// <summary>
        /// Differs from AnalogueInputParameterFactories by dropping VarSyncInputIndex, Clipped and
        /// the trim and reset-compensation entries, and by adding VarAgpGain and VarNetworkGain as
        /// ordinary GainParameterFactory gains beside the compensated gains.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> Factories = new Dictionary<CompensatedAnalogueInputParameterId, Type>
        {
            { CompensatedAnalogueInputParameterId.Name, typeof(StringParameterFactory) },
            { CompensatedAnalogueInputParameterId.CurrentAlias, typeof(StringParameterFactory) },
            { CompensatedAnalogueInputParameterId.ResetLabelMacroDeviceParameter, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { CompensatedAnalogueInputParameterId.MeterSlotParameter, typeof(MeterSlotParameterFactory) },
            { CompensatedAnalogueInputParameterId.SignalOverloadFlagParameter, typeof(SignalOverloadFlagParameterFactory) },
            { CompensatedAnalogueInputParameterId.INT, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.CurrentAnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { CompensatedAnalogueInputParameterId.VarMasterGain, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.Gain, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.Phantom48Enabled, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.Muted, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.VarMasterLinkedGain, typeof(SwitchParameterFactory) },
            { CompensatedAnalogueInputParameterId.CurrentEdController, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedAnalogueInputParameterId.LocalOwnershipControl, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedAnalogueInputParameterId.VarAgpCompGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAnalogueInputParameterId.VarAgpGain, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.VarNetworkCompGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAnalogueInputParameterId.VarNetworkGain, typeof(GainParameterFactory) },
            { CompensatedAnalogueInputParameterId.ClipHold, typeof(LatchingFlagDeviceParameter.Factory) }
        };

        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories => Factories;
    }
}
