/*
 * Supplies the factory type for each parameter id of a compensated audio input channel, through a
 * static id-to-Type table filled once at class initialisation and returned by the overridden
 * property. The entries largely mirror the analogue input lookup, but the two tables are separate.
 * Ids here are CompensatedAudioInputChannelParameterId values, and a factory change made in one
 * table is not picked up by the other.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Keyed by its own enum, so an AnalogueInputParameterId cannot be looked up here even where
    /// the names match. PadAmount and Audition have no entry in this map.
    /// </summary>
    internal sealed class CompensatedAudioInputChannelParameterFactoryLookup : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// Unlike the analogue input map, the compensating gains are built by a plain gain factory.
        /// There are no gain compensation reset macros, and only one clip flag,
        /// CompensatedSignalClipFlag, which latches.
        /// </summary>
        private static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> parameterFactories = new Dictionary<CompensatedAudioInputChannelParameterId, Type>
		{
			{ CompensatedAudioInputChannelParameterId.Name, typeof(StringParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.Label, typeof(StringParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ CompensatedAudioInputChannelParameterId.Level, typeof(MeterSlotParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.LevelClipFlag, typeof(SignalOverloadFlagParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.Mute, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.MicGain, typeof(GainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.LineGain, typeof(GainParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.PhantomPower, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.Pad, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.AutoPadEnable, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.LimiterIn, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.LimiterActive, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.Attention, typeof(SwitchParameterFactory) },
			{ CompensatedAudioInputChannelParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.MicGainCompensationPoint, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.MicGainCompensatingTrim, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.LineGainCompensationPoint, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.LineGainCompensatingTrim, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatedSignalClipFlag, typeof(LatchingFlagDeviceParameter.Factory) },
        };

        /// <summary>
        /// Returns the static table itself, so every instance shares it and a change made through
        /// this property would reach them all. A duplicate key added to the initialiser fails
        /// during type initialisation, at or before the first use of the class, not when this
        /// property runs.
        /// </summary>
        protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories { get { return parameterFactories; } }
    }
}
