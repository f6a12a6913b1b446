/*
 * Maps each CompensatedAudioInputChannelParameterId id to a factory type and exposes the table to
 * the ParameterFactoryLookup base through the ParameterFactories override. Its entries largely
 * repeat the analogue input table in ToolboxDesignerMethodTree, with the same factory for each
 * shared id. The two tables differ mainly in how the compensated gains are controlled.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class ViewSerializerMethodTree : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// In the analogue input table each compensated gain has a
        /// CompensatingTrimGainParameterFactory control and a reset. This table instead pairs
        /// CompensatedGpoNetworkGain with GpoNetworkControl and CompensatedGpoHostManualGain with
        /// GpoHostManualControl, both using plain GainParameterFactory, and it has no reset
        /// entries. It also omits TriggerTalkback, UniverseRoomCompensationDelayInSamples and
        /// HostValidTransitionIdentifier. The dictionary is static and built once, and a duplicate
        /// key throws from Dictionary.Add during type initialization.
        /// </summary>
        static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> parameterFactories = new Dictionary<CompensatedAudioInputChannelParameterId, Type>
        {
            { CompensatedAudioInputChannelParameterId.ChannelName, typeof(StringParameterFactory) },
            { CompensatedAudioInputChannelParameterId.ChannelNameNotMatchingMeterLabel, typeof(StringParameterFactory) },
            { CompensatedAudioInputChannelParameterId.InitialiseChannelName, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.Slot, typeof(MeterSlotParameterFactory) },
            { CompensatedAudioInputChannelParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
            { CompensatedAudioInputChannelParameterId.FilterLsControl, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.InputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { CompensatedAudioInputChannelParameterId.GpoHostControl, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatedGpoHostGain, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.EQControl, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.UniverseOutControl, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.UniverseOutSwitchOverrideStateIndicator, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensationOverrideStateIndicator, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.AmberLockStateIndicator, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.HpfStateControl, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.CompensatedGpoNetworkGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.GpoNetworkControl, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatedGpoHostManualGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.GpoHostManualControl, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.SoftwareLockedControlIdentifier, typeof(LatchingFlagDeviceParameter.Factory) }
        };

        protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories
        {
            get
            {
                // Returns the single static instance rather than a copy, so every instance reads
                // the same table.
                return parameterFactories;
            }
        }
    }
}
