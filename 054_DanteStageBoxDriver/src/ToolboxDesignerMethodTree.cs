/*
 * Maps each analogue input channel parameter id to the factory type that builds it, and exposes
 * the table to the ParameterFactoryLookup base through the ParameterFactories override. The
 * ResetGainCompensationDeviceParameterFactory alias binds that name to the Driver.Construction
 * type. Both gain compensation reset entries therefore resolve to that type, not to a like-named
 * type in another imported namespace. ViewSerializerMethodTree holds a close variant of this table
 * keyed by CompensatedAudioInputChannelParameterId.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using ResetGainCompensationDeviceParameterFactory=PRIRORA.DanteStageBox.Driver.Construction.ResetGainCompensationDeviceParameterFactory;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>A toolbox designer method tree.</summary>
    internal sealed class ToolboxDesignerMethodTree : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Static and built once at type initialization, so every instance shares it; a repeated
        /// key makes Dictionary.Add throw at that point. The compensated network gain comes with a
        /// trim control using CompensatingTrimGainParameterFactory and a reset using the aliased
        /// factory. The compensated host manual gain comes with the same pair. TriggerTalkback
        /// alone uses SwitchWithMomentaryParameterFactory, and
        /// UniverseRoomCompensationDelayInSamples is the only int-valued entry. The two identifier
        /// ids use LatchingFlagDeviceParameter.Factory.
        /// </summary>
        static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.ChannelName, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.ChannelNameNotMatchingMeterLabel, typeof(StringParameterFactory) },
            { AnalogueInputParameterId.InitialiseChannelName, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputParameterId.Slot, typeof(MeterSlotParameterFactory) },
            { AnalogueInputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputParameterId.FilterLsControl, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.InputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputParameterId.GpoHostControl, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.CompensatedGpoHostGain, typeof(GainParameterFactory) },
            { AnalogueInputParameterId.EQControl, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.UniverseOutControl, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.UniverseRoomCompensationDelayInSamples, typeof(IntParameterFactory) },
            { AnalogueInputParameterId.UniverseOutSwitchOverrideStateIndicator, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.CompensationOverrideStateIndicator, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.AmberLockStateIndicator, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.HpfStateControl, typeof(SwitchParameterFactory) },
            { AnalogueInputParameterId.TriggerTalkback, typeof(SwitchWithMomentaryParameterFactory) },
            { AnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputParameterId.CompensatedGpoNetworkGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.GpoNetworkCompensationControl, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.GainCompensationReset, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.CompensatedGpoHostManualGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.GpoNetworkManualCompensationControl, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.GainCompensationResetMacro, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.HostValidTransitionIdentifier, typeof(LatchingFlagDeviceParameter.Factory) },
            { AnalogueInputParameterId.SoftwareLockedControlIdentifier, typeof(LatchingFlagDeviceParameter.Factory) }
        };

        /// <summary>Gets the parameter factories.</summary>
        /// <value>The parameter factories.</value>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get
            {
                // Returns the shared static instance itself rather than a copy, so all instances
                // see identical entries.
                return parameterFactories;
            }
        }
    }
}
