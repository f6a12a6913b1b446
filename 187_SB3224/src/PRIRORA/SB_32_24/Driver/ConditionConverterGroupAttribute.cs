/*
 * Maps each compensated analogue input parameter id to the type of factory that builds it. The
 * ParameterFactoryLookup base reads the table through the ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class ConditionConverterGroupAttribute : ParameterFactoryLookup<CompensatedAnalogueInputParameterId
        >
    {
        /// <summary>
        /// Static, so every instance shares one table, built once when the type is first
        /// initialized; a repeated key would make the initializer throw at that point. Gains split
        /// by factory: GainPlusDigital, GainTrimDigital, GainPlusManual and GainTrimManual use
        /// GainParameterFactory, while GainPlusCompensation and GainTrimCompensatedMicPad use
        /// CompensatedGainParameterFactory. One factory type can serve several ids; for example,
        /// SwitchParameterFactory builds ExpandableModuleFitted, HighGainMode, HighGainModeMute and
        /// ManualGainControl, so the factory alone does not identify the parameter.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> parameterFactories = new Dictionary
            <CompensatedAnalogueInputParameterId, Type>() { {CompensatedAnalogueInputParameterId.PhysicalName, typeof(
            StringParameterFactory) }, {CompensatedAnalogueInputParameterId.VirtualName, typeof(StringParameterFactory
            ) }, {CompensatedAnalogueInputParameterId.VirtualNameReset, typeof(ResetLabelMacroDeviceParameter.Factory)
            }, {CompensatedAnalogueInputParameterId.AudioSignalPresent, typeof(MeterSlotParameterFactory) }, {
            CompensatedAnalogueInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) }, {
            CompensatedAnalogueInputParameterId.ExpandableModuleFitted, typeof(SwitchParameterFactory) }, {
            CompensatedAnalogueInputParameterId.DetectedAnalogueInputMode, typeof(
            AnalogueInputModeDeviceParameter.ParameterFactory) }, {CompensatedAnalogueInputParameterId.GainPlusDigital,
            typeof(GainParameterFactory) }, {CompensatedAnalogueInputParameterId.GainTrimDigital, typeof(
            GainParameterFactory) }, {CompensatedAnalogueInputParameterId.HighGainMode, typeof(SwitchParameterFactory)
            }, {CompensatedAnalogueInputParameterId.HighGainModeMute, typeof(SwitchParameterFactory) }, {
            CompensatedAnalogueInputParameterId.ManualGainControl, typeof(SwitchParameterFactory) }, {
            CompensatedAnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) }, {
            CompensatedAnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }, {
            CompensatedAnalogueInputParameterId.GainPlusCompensation, typeof(CompensatedGainParameterFactory) }, {
            CompensatedAnalogueInputParameterId.GainPlusManual, typeof(GainParameterFactory) }, {
            CompensatedAnalogueInputParameterId.GainTrimCompensatedMicPad, typeof(CompensatedGainParameterFactory) }, {
            CompensatedAnalogueInputParameterId.GainTrimManual, typeof(GainParameterFactory) }, {
            CompensatedAnalogueInputParameterId.LatchSignalOverload, typeof(LatchingFlagDeviceParameter.Factory) }
            };

        /// <summary>
        /// Returns the shared static dictionary itself rather than a copy, so any change made
        /// through it affects the table for all instances.
        /// </summary>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
