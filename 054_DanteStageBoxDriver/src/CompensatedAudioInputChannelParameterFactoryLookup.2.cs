/*
 * Maps compensated audio input channel parameter ids to the factory types that build them,
 * exported to MEF as a shared ParameterFactoryLookup. It resembles the analogue input table but is
 * not identical to it. Here the uncompensated trim and pad-on gains use GainParameterFactory
 * rather than CompensatingTrimGainParameterFactory. There are no reset-compensation entries and no
 * Name, PhantomOn or LevelPadSwitch entries. The pad switch key is PadOnPanel. Every instance
 * returns the one static dictionary.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control.AnalogueInputModeDeviceParameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter;
using PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter;

namespace PRIRORA.DanteStageBox.Driver
{
    // ReSharper disable once ClassNeverInstantiated.Global
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class CompensatedAudioInputChannelParameterFactoryLookup : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// Stores Type objects, not instances. Mode, gain and switch ids share factory types: Mute,
        /// Phase, HighPass, PadOnPanel and both lock ids use SwitchParameterFactory. Gain,
        /// TrimFrontPanel and both uncompensated gains use GainParameterFactory. The ownership
        /// factories are fully qualified because both imported ownership namespaces declare a type
        /// named Factory. ResetSwitch uses the latching flag factory, whose namespace is not
        /// imported. A duplicate key would make the collection initializer's Add throw during
        /// static initialization.
        /// </summary>
        private static readonly Dictionary<CompensatedAudioInputChannelParameterId, System.Type> parameterFactories
            = new Dictionary<CompensatedAudioInputChannelParameterId, System.Type>
            {
                {CompensatedAudioInputChannelParameterId.CustomLabel, typeof(StringParameterFactory)},
                {CompensatedAudioInputChannelParameterId.Meter, typeof(MeterSlotParameterFactory)},
                {CompensatedAudioInputChannelParameterId.OverloadFlag, typeof(SignalOverloadFlagParameterFactory)},
                {
                    CompensatedAudioInputChannelParameterId.Mute,
                    typeof(SwitchParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.Mode,
                    typeof(PRIRORA.TempestDante.IODevice.Control.AnalogueInputModeDeviceParameter.ParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.Gain,
                    typeof(GainParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.TrimFrontPanel,
                    typeof(GainParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.Phase,
                    typeof(SwitchParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.HighPass,
                    typeof(SwitchParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.PadOnPanel,
                    typeof(SwitchParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.LockFrontPanel,
                    typeof(SwitchParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.LockRemote,
                    typeof(SwitchParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.OwnerName,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory)
                },
                {
                    CompensatedAudioInputChannelParameterId.LocalOwnershipState,
                    typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory)
                },
                {
                    CompensatedAudioInputChannelParameterId.CompensatedTrimGain,
                    typeof(CompensatedGainParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.UncompensatedTrimGain,
                    typeof(GainParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.CompensatedPadOnGain,
                    typeof(CompensatedGainParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.UncompensatedPadOnGain,
                    typeof(GainParameterFactory)
                },
                {
                    CompensatedAudioInputChannelParameterId.ResetSwitch,
                    typeof(PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory)
                }
            };

        /// <summary>
        /// Returns the shared static table directly, so callers all see the same object.
        /// </summary>
        protected override Dictionary<CompensatedAudioInputChannelParameterId, System.Type> ParameterFactories
        {
            get { return parameterFactories; }
        }
    }
}
