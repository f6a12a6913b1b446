/*
 * Maps every analogue input channel parameter id to the factory type that builds it, covering
 * naming, metering, overload, trim, phantom power, pad, forced output states, GPO ownership,
 * compensated trim and update flags. The ParameterFactoryLookup base reads the table through the
 * ParameterFactories override. Because the table is static, all instances and all channels share
 * one dictionary.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Sealed and bound to AnalogueInputParameterId. The three Reset ids map to reset factory
    /// types, and RevealSelected is the only id that uses SwitchWithMomentaryParameterFactory.
    /// </summary>
    internal sealed class ProjectResolverGroupAttribute : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Each id may appear only once, since a repeated key makes the initializer throw while the
        /// type loads. Types may repeat: ChannelTrim and ChannelTrimEffectiveValue both use
        /// GainParameterFactory, and the two compensated trim effective ids both use
        /// CompensatedGainParameterFactory.
        /// </summary>
        static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.Name, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.TemporaryLabel, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.ResetNames, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputParameterId.SignalMeter, typeof(MeterSlotParameterFactory) },
            { AnalogueInputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputParameterId.SignalHighpassFilterSwitch, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputParameterId.ChannelTrimEffectiveValue, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.ChannelTrim, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.DetectPhantomSignal, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.SetPhantomSignal, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.InputLimiterFilterSwitch, typeof(IntParameterFactory) },
            { AnalogueInputParameterId.SignalPad, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.DetectSignalClipping, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.ForceChannelOutputSilent, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.ForceChannelOutputActive, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.RevealSelected, typeof(SwitchWithMomentaryParameterFactory) },
            { AnalogueInputParameterId.GpoOwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.LocalGpoOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputParameterId.CompensatedTrimEffective, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.CompensatedTrim, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.ResetCompensatedTrim, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.CompensatedTrimEffectiveValue, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.CompensatedTrimActiveFlag, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.ResetCompensatedTrimActiveFlag, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.DiagnosticsUpdated, typeof(LatchingFlagDeviceParameter.Factory) },
            { AnalogueInputParameterId.TransferStatisticsUpdated, typeof(LatchingFlagDeviceParameter.Factory) },
        };

        /// <summary>
        /// Overrides the base hook with the shared static table. The getter returns the same
        /// dictionary instance each time, not a copy, so a change made through it would be seen by
        /// every instance.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get { return ProjectResolverGroupAttribute.parameterFactories; }
        }
    }
}
