/*
 * Tells the ParameterFactoryLookup base which factory type builds each parameter of a compensated
 * audio input channel. The table is one static dictionary, filled once at type initialization. The
 * ParameterFactories override hands that same dictionary to the base for every instance. The
 * constructor does nothing, so instances differ only by identity and all resolve factories the
 * same way.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    internal sealed class DialogTableConditionSet :
        ParameterFactoryLookup<CompensatedAudioInputChannelParameterId>
    {
        /// <summary>
        /// Several ids share a factory. Mute, LowCutFilterIn, NatlComp, InputLink, PhsRvse, Phntm
        /// and Pad all map to SwitchParameterFactory, and Name and RxChannelName both map to
        /// StringParameterFactory. The gain entries split: CompGain and CompTrim use
        /// CompensatedGainParameterFactory, while CompGainNominal, CompTrimNominal, BLNG and FLNG
        /// use the plain GainParameterFactory. The values are Type objects, not factory instances.
        /// Keys must be unique. The collection initializer calls Add, so a repeated id throws
        /// during type initialization, and every later use of the class then fails.
        /// </summary>
        private static readonly
            Dictionary<CompensatedAudioInputChannelParameterId, System.Type>
            parameterFactories =
                new Dictionary<CompensatedAudioInputChannelParameterId, System.Type>
                {
                    {
                        CompensatedAudioInputChannelParameterId.Name,
                        typeof(StringParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.RxChannelName,
                        typeof(StringParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.ResetName,
                        typeof(ResetLabelMacroDeviceParameter.Factory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.Meter,
                        typeof(MeterSlotParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.Overload,
                        typeof(SignalOverloadFlagParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.Mute,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.AnalogInputSelect,
                        typeof(
                            AnalogueInputModeDeviceParameter.ParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.BLNG,
                        typeof(GainParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.FLNG,
                        typeof(GainParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.LowCutFilterIn,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.NatlComp,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.InputLink,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.PhsRvse,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.Phntm,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.Pad,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.BankOwner,
                        typeof(OwnerNameDeviceParameter.Factory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.BankOwnership,
                        typeof(LocalOwnershipStateDeviceParameter.Factory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.CompGain,
                        typeof(CompensatedGainParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.CompGainNominal,
                        typeof(GainParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.CompTrim,
                        typeof(CompensatedGainParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.CompTrimNominal,
                        typeof(GainParameterFactory)
                    },
                    {
                        CompensatedAudioInputChannelParameterId.Latch,
                        typeof(LatchingFlagDeviceParameter.Factory)
                    }
                };

        /// <summary>
        /// Holds no state, so every instance reads the one static table.
        /// </summary>
        public DialogTableConditionSet()
        {
        }

        protected override
            Dictionary<CompensatedAudioInputChannelParameterId, System.Type>
            ParameterFactories
        {
            // Returns the static dictionary itself rather than a copy. Anything that adds or
            // removes entries through this reference changes the mapping for every instance for as
            // long as the process runs.
            get { return parameterFactories; }
        }
    }
}
