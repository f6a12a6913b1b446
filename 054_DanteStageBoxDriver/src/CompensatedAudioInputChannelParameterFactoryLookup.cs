using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace DanteStageBox.Driver
{
    /// <summary>
    /// Maps each compensated input channel parameter to its factory. The set is close to the
    /// analogue input map, with a few differences.
    /// </summary>
    internal sealed class CompensatedAudioInputChannelParameterFactoryLookup : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// Unlike the analogue input map, PadSwitch here is built by a switch factory and the
        /// compensating gains by a plain gain factory. There are no gain compensation reset macros,
        /// and only one clip flag, AdditionalMeterClipped, which latches.
        /// </summary>
        private static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> parameterFactories = new Dictionary<CompensatedAudioInputChannelParameterId, Type>
		{
			{ CompensatedAudioInputChannelParameterId.Label, typeof(StringParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.VocalistName, typeof(StringParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ CompensatedAudioInputChannelParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.OnSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.FixedGain, typeof(GainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.TrimGain, typeof(GainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.SoftMuteSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PhantomPower, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PadSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.FadeInSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.FadeOutSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.SoloSwitch, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.CompensatedTrimGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatingTrimGain, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatedFixedGain, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatingFixedGain, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.AdditionalMeterClipped, typeof(LatchingFlagDeviceParameter.Factory) },
        };

        /// <summary>
        /// Returns the shared static map, so every lookup instance sees the same entries.
        /// </summary>
        protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories { get { return parameterFactories; } }
    }
}
