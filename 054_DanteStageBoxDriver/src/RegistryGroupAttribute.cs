/*
 * Maps each compensated audio input channel parameter id to the factory type that builds it,
 * covering names, meters, overload, high-pass, input mode, trim, phantom power, pad, forced output
 * states, GPO ownership, compensated trim and the diagnostics flag. The ParameterFactoryLookup
 * base reads the static table through the ParameterFactories override, so all instances share one
 * dictionary.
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
    /// <summary>
    /// Sealed and keyed by CompensatedAudioInputChannelParameterId, an enum separate from the
    /// analogue input ids even where member names match.
    /// </summary>
    internal sealed class RegistryGroupAttribute : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// Ids must be unique, because a repeated key makes the collection initializer throw while
        /// the type loads and leaves the class unusable. GainParameterFactory serves four ids here,
        /// including CompensatedTrim and CompensatedTrimActiveFlag, while the two effective
        /// compensated ids use CompensatedGainParameterFactory. Only ResetNames has a reset
        /// factory.
        /// </summary>
        static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> parameterFactories = new Dictionary<CompensatedAudioInputChannelParameterId, Type>
        {
            { CompensatedAudioInputChannelParameterId.Name, typeof(StringParameterFactory) },
            { CompensatedAudioInputChannelParameterId.TemporaryLabel, typeof(StringParameterFactory) },
            { CompensatedAudioInputChannelParameterId.ResetNames, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.SignalMeter, typeof(MeterSlotParameterFactory) },
            { CompensatedAudioInputChannelParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
            { CompensatedAudioInputChannelParameterId.SignalHighpassFilterSwitch, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { CompensatedAudioInputChannelParameterId.ChannelTrimEffectiveValue, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.ChannelTrim, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.DetectPhantomSignal, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.SetPhantomSignal, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.SignalPad, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.DetectSignalClipping, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.ForceChannelOutputSilent, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.ForceChannelOutputActive, typeof(SwitchParameterFactory) },
            { CompensatedAudioInputChannelParameterId.GpoOwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.LocalGpoOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedAudioInputChannelParameterId.CompensatedTrimEffective, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatedTrim, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatedTrimEffectiveValue, typeof(CompensatedGainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.CompensatedTrimActiveFlag, typeof(GainParameterFactory) },
            { CompensatedAudioInputChannelParameterId.DiagnosticsUpdated, typeof(LatchingFlagDeviceParameter.Factory) },
        };

        /// <summary>
        /// Returns the static dictionary itself on every call, not a copy. Editing it would change
        /// the lookup for every instance of this class.
        /// </summary>
        protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories
        {
            get { return RegistryGroupAttribute.parameterFactories; }
        }
    }
}
