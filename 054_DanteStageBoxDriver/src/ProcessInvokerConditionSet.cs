/*
 * Tells the ParameterFactoryLookup base which factory type builds each analogue input channel
 * parameter; this is the largest of these tables. The mapping is a static dictionary, created once
 * when the type initializes and returned by the ParameterFactories override. Every instance
 * therefore resolves ids the same way, and nothing is set per instance. Two entries name their
 * factory with the fully qualified driver Construction namespace.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    internal sealed class ProcessInvokerConditionSet :
        ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Compared with the compensated input table, CompTrim here uses
        /// CompensatingTrimGainParameterFactory, and CompTrimNominal uses
        /// CompensatedGainParameterFactory rather than the plain gain factory. There is no
        /// CompGainNominal. This table adds PhntmGainIndex, NomLevel, CompReset,
        /// CompTrimCompensationTrim, CompTrimCompensationReset and MomentaryControls. CompReset and
        /// CompTrimCompensationReset share ResetGainCompensationDeviceParameterFactory, and Latch
        /// and MomentaryControls share LatchingFlagDeviceParameter.Factory. Keys must be unique:
        /// the initializer calls Add, so a repeated id throws during type initialization.
        /// </summary>
        private static readonly
            Dictionary<AnalogueInputParameterId, System.Type>
            parameterFactories =
                new Dictionary<AnalogueInputParameterId, System.Type>
                {
                    {
                        AnalogueInputParameterId.Name,
                        typeof(StringParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.RxChannelName,
                        typeof(StringParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.ResetName,
                        typeof(ResetLabelMacroDeviceParameter.Factory)
                    },
                    {
                        AnalogueInputParameterId.Meter,
                        typeof(MeterSlotParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.Overload,
                        typeof(SignalOverloadFlagParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.Mute,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.AnalogInputSelect,
                        typeof(
                            AnalogueInputModeDeviceParameter.ParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.BLNG,
                        typeof(GainParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.FLNG,
                        typeof(GainParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.LowCutFilterIn,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.NatlComp,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.PhntmGainIndex,
                        typeof(IntParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.PhsRvse,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.Phntm,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.Pad,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.InputLink,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.NomLevel,
                        typeof(SwitchWithMomentaryParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.BankOwner,
                        typeof(OwnerNameDeviceParameter.Factory)
                    },
                    {
                        AnalogueInputParameterId.BankOwnership,
                        typeof(LocalOwnershipStateDeviceParameter.Factory)
                    },
                    {
                        AnalogueInputParameterId.CompGain,
                        typeof(CompensatedGainParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.CompTrim,
                        typeof(CompensatingTrimGainParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.CompReset,
                        typeof(
                            PRIRORA.DanteStageBox.Driver.Construction
                                .ResetGainCompensationDeviceParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.CompTrimNominal,
                        typeof(CompensatedGainParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.CompTrimCompensationTrim,
                        typeof(CompensatingTrimGainParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.CompTrimCompensationReset,
                        typeof(
                            PRIRORA.DanteStageBox.Driver.Construction
                                .ResetGainCompensationDeviceParameterFactory)
                    },
                    {
                        AnalogueInputParameterId.Latch,
                        typeof(LatchingFlagDeviceParameter.Factory)
                    },
                    {
                        AnalogueInputParameterId.MomentaryControls,
                        typeof(LatchingFlagDeviceParameter.Factory)
                    }
                };

        /// <summary>
        /// Empty and stateless, so any two instances are interchangeable because both read the
        /// static table.
        /// </summary>
        public ProcessInvokerConditionSet()
        {
        }

        protected override
            Dictionary<AnalogueInputParameterId, System.Type>
            ParameterFactories
        {
            // Hands out the dictionary itself, not a copy. A change made through this reference
            // alters the lookups for every instance for the rest of the process.
            get { return parameterFactories; }
        }
    }
}
