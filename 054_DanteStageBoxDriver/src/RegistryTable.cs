/*
 * Maps each compensated audio input channel parameter id to its factory type. The entries cover
 * the name and meter, switches for phantom power, pad, polarity and low-cut filters, input mode,
 * gains, ownership, and the compensated gains. The static table reaches the base
 * ParameterFactoryLookup through ParameterFactories, and MEF exports the class as a shared
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class RegistryTable :
        ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// TargetInputGain and TargetLineInputGain use the plain GainParameterFactory here. The
        /// analogue input table in ClientService maps its ids of the same names to
        /// CompensatingTrimGainParameterFactory, so the two tables are not interchangeable. Only
        /// the Compensated targets use CompensatedGainParameterFactory, and CompensatorActive alone
        /// uses the latching flag factory. MicGain and InputGain share GainParameterFactory with
        /// the targets. A repeated key would make Add throw during static initialization.
        /// </summary>
        static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> _parameterFactories = new Dictionary<CompensatedAudioInputChannelParameterId, Type>
        {
            { CompensatedAudioInputChannelParameterId.Name, typeof(StringParameterFactory) },
            { CompensatedAudioInputChannelParameterId.Meter, typeof(MeterSlotParameterFactory) },

            { CompensatedAudioInputChannelParameterId.Phantom48, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { CompensatedAudioInputChannelParameterId.MicGain, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.InputGain, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.InputPad, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.PolarityInvert, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.LowCutFilterBypass, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.LowCutFilterStandardEnable, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.LowCutFilterSteepEnable, typeof(SwitchParameterFactory) },

            { CompensatedAudioInputChannelParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.CompensatedTargetInputGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.TargetInputGain, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatedTargetLineInputGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.TargetLineInputGain, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatorActive, typeof(LatchingFlagDeviceParameter.Factory) },
        };

        /// <summary>
        /// Returns the static table itself, shared by every instance.
        /// </summary>
        protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories =>
            _parameterFactories;
    }
}
