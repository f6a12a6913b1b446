/*
 * Exports through MEF one shared lookup from each AnalogueInputParameterId to the factory type for
 * its parameter. Plain gains use GainParameterFactory, compensated gains use
 * CompensatedGainParameterFactory, trims use CompensatingTrimGainParameterFactory, and the two
 * trim resets use a factory from the driver's own Construction namespace. Boolean settings such as
 * AutoSafe and RecallSafe use SwitchParameterFactory, while the validity and padding flags use the
 * latching flag factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using Construction = PRIRORA.DanteStageBox.Driver.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Shared creation gives one instance per MEF container, and the non-generic
    /// ParameterFactoryLookup export contract lets it be collected with the other lookups.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class ServerType
        : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Built once on first use; a duplicated key would make Dictionary.Add throw and fail type
        /// initialization. LocalEditEnable maps to SwitchWithMomentaryParameterFactory rather than
        /// the plain switch factory used for the gang and recall flags. The Construction alias
        /// points at the driver's own namespace, so the two reset entries take their factory from
        /// there rather than from the imported TempestDante construction namespace.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories =
            new Dictionary<AnalogueInputParameterId, Type>
                {
                    { AnalogueInputParameterId.Name, typeof(StringParameterFactory) },
                    { AnalogueInputParameterId.LineLevelPartNumber, typeof(StringParameterFactory) },
                    { AnalogueInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
                    { AnalogueInputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
                    { AnalogueInputParameterId.SignalOverloadFlagReset, typeof(SwitchParameterFactory) },
                    { AnalogueInputParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
                    { AnalogueInputParameterId.DesiredGain, typeof(GainParameterFactory) },
                    { AnalogueInputParameterId.ActualGain, typeof(GainParameterFactory) },
                    { AnalogueInputParameterId.AutoSafe, typeof(SwitchParameterFactory) },
                    { AnalogueInputParameterId.LineLevelTrim, typeof(SwitchParameterFactory) },
                    { AnalogueInputParameterId.LineLevelSwitcherOnDemand, typeof(IntParameterFactory) },
                    { AnalogueInputParameterId.FocusedRecallSensitive, typeof(SwitchParameterFactory) },
                    { AnalogueInputParameterId.RecallSafe, typeof(SwitchParameterFactory) },
                    { AnalogueInputParameterId.GangParameter, typeof(SwitchParameterFactory) },
                    { AnalogueInputParameterId.GangMaster, typeof(SwitchParameterFactory) },
                    { AnalogueInputParameterId.LocalEditEnable, typeof(SwitchWithMomentaryParameterFactory) },
                    { AnalogueInputParameterId.DomainOwnerName, typeof(OwnerNameDeviceParameter.Factory) },
                    { AnalogueInputParameterId.DomainOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
                    { AnalogueInputParameterId.CompensatedDesiredGain, typeof(CompensatedGainParameterFactory) },
                    { AnalogueInputParameterId.ManualCompensationTrim, typeof(CompensatingTrimGainParameterFactory) },
                    { AnalogueInputParameterId.ManualCompensationTrimReset, typeof(Construction.ResetGainCompensationDeviceParameterFactory) },
                    { AnalogueInputParameterId.CompensatedActualGain, typeof(CompensatedGainParameterFactory) },
                    { AnalogueInputParameterId.ActualCompensationTrim, typeof(CompensatingTrimGainParameterFactory) },
                    { AnalogueInputParameterId.ActualCompensationTrimReset, typeof(Construction.ResetGainCompensationDeviceParameterFactory) },
                    { AnalogueInputParameterId.CompensatedDesiredGainIsValid, typeof(LatchingFlagDeviceParameter.Factory) },
                    { AnalogueInputParameterId.PaddingFlag, typeof(LatchingFlagDeviceParameter.Factory) }
                };

        /// <summary>
        /// Returns the one static table, so all instances of this lookup share it.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
