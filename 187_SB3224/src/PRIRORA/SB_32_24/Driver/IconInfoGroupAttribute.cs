/*
 * Maps each analogue input parameter id to the type of factory that builds it. The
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
    internal sealed class IconInfoGroupAttribute : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Covers mic preamp and instrument gain. Gain compensation comes in with-mic-pad and
        /// no-mic-pad pairs that use the same three factories: CompensatedGainParameterFactory for
        /// gain plus compensation, CompensatingTrimGainParameterFactory for the trim, and
        /// Construction.ResetGainCompensationDeviceParameterFactory for the trim reset.
        /// LatchSignalOverload and ResetLatch both use LatchingFlagDeviceParameter.Factory.
        /// InstGainAttenuationThreshold is the only id built by IntParameterFactory. A repeated key
        /// would throw during type initialization.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories = new Dictionary
            <AnalogueInputParameterId, Type>() { {AnalogueInputParameterId.PhysicalName, typeof(StringParameterFactory)
            }, {AnalogueInputParameterId.VirtualName, typeof(StringParameterFactory) }, {AnalogueInputParameterId.
            VirtualNameReset, typeof(ResetLabelMacroDeviceParameter.Factory) }, {AnalogueInputParameterId.
            AudioSignalPresent, typeof(MeterSlotParameterFactory) }, {AnalogueInputParameterId.SignalOverload, typeof(
            SignalOverloadFlagParameterFactory) }, {AnalogueInputParameterId.ExpandableModuleFitted, typeof(
            SwitchParameterFactory) }, {AnalogueInputParameterId.DetectedAnalogueInputMode, typeof(
            AnalogueInputModeDeviceParameter.ParameterFactory) }, {AnalogueInputParameterId.MicPreampGain, typeof(
            GainParameterFactory) }, {AnalogueInputParameterId.InstGain, typeof(GainParameterFactory) }, {
            AnalogueInputParameterId.MicPreampManualGainControl, typeof(SwitchParameterFactory) }, {
            AnalogueInputParameterId.InstGainAutomaticMode, typeof(SwitchParameterFactory) }, {AnalogueInputParameterId
            .InstGainAttenuationThreshold, typeof(IntParameterFactory) }, {AnalogueInputParameterId.
            InstGainAutomaticGainControl, typeof(SwitchParameterFactory) }, {AnalogueInputParameterId.OwnerName, typeof
            (OwnerNameDeviceParameter.Factory) }, {AnalogueInputParameterId.OwnershipState, typeof(
            LocalOwnershipStateDeviceParameter.Factory) }, {AnalogueInputParameterId.
            GainPlusCompensationWithMicPad, typeof(CompensatedGainParameterFactory) }, {AnalogueInputParameterId.
            GainTrimWithMicPad, typeof(CompensatingTrimGainParameterFactory) }, {AnalogueInputParameterId.
            ResetGainTrimWithMicPad, typeof(Construction.ResetGainCompensationDeviceParameterFactory) }, {
            AnalogueInputParameterId.GainPlusCompensationNoMicPad, typeof(CompensatedGainParameterFactory) }, {
            AnalogueInputParameterId.GainTrimNoMicPad, typeof(CompensatingTrimGainParameterFactory) }, {
            AnalogueInputParameterId.ResetGainTrimNoMicPad, typeof(
            Construction.ResetGainCompensationDeviceParameterFactory) }, {AnalogueInputParameterId.LatchSignalOverload,
            typeof(LatchingFlagDeviceParameter.Factory) }, {AnalogueInputParameterId.ResetLatch, typeof(
            LatchingFlagDeviceParameter.Factory) } };

        /// <summary>
        /// Returns the shared static table rather than a copy.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
