/*
 * Exports through MEF one shared lookup from each CompensatedAudioInputChannelParameterId to the
 * factory type for its parameter. It follows the same pattern as the analogue input table but with
 * its own ids: gain and target gain use GainParameterFactory, the compensated gains use
 * CompensatedGainParameterFactory, and the target-gain valid flag uses the latching flag factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Shared creation means one instance per MEF container, and exporting under the non-generic
    /// ParameterFactoryLookup contract lets it be imported with the other lookups.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class StreamHelper
        : ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// Both trims, CompensationTrim and CompensatedGainTrim, use the plain GainParameterFactory
        /// and have no reset entries, and LocalEditEnable uses the plain SwitchParameterFactory, so
        /// this table differs from the AnalogueInputParameterId one at those keys. A duplicate key
        /// would throw from Dictionary.Add on first use of the type.
        /// </summary>
        private static readonly Dictionary<CompensatedAudioInputChannelParameterId, Type> parameterFactories =
            new Dictionary<CompensatedAudioInputChannelParameterId, Type>
                {
                    { CompensatedAudioInputChannelParameterId.Name, typeof(StringParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.SignalOverloadFlagReset, typeof(SwitchParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.Gain, typeof(GainParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.TargetGain, typeof(GainParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.TargetGove, typeof(SwitchParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.ProtectedRecall, typeof(SwitchParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.CommonRecall, typeof(SwitchParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.GangParameter, typeof(SwitchParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.GangMaster, typeof(SwitchParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.LocalEditEnable, typeof(SwitchParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.DomainOwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                    { CompensatedAudioInputChannelParameterId.DomainOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                    { CompensatedAudioInputChannelParameterId.CompensatedTargetGain, typeof(CompensatedGainParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.CompensationTrim, typeof(GainParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.CompensatedGain, typeof(CompensatedGainParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.CompensatedGainTrim, typeof(GainParameterFactory) },
                    { CompensatedAudioInputChannelParameterId.CompensatedTargetGainValidFlag,typeof(LatchingFlagDeviceParameter.Factory)},
                };

        /// <summary>
        /// Every read returns the same static dictionary.
        /// </summary>
        protected override Dictionary<CompensatedAudioInputChannelParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
