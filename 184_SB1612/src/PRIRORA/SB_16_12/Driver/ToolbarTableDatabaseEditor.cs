/*
 * Maps each analogue input parameter id to its factory type for the ParameterFactoryLookup base.
 * Beyond names, labels, metering, overload, input switches, gains and ownership, it pairs both the
 * compensated gain and the compensated digital gain with a compensating trim gain and a reset. It
 * also adds a low-cut frequency and latches for overload and phantom limit.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class ToolbarTableDatabaseEditor : ParameterFactoryLookup<AnalogueInputParameterId> {
        /// <summary>
        /// Construction.ResetGainCompensationDeviceParameterFactory resolves through the enclosing
        /// namespace to PRIRORA.SB_16_12.Driver.Construction, not to the imported TempestDante
        /// Construction namespace; both reset ids use it. LowCutFrequency is the only entry built
        /// by IntParameterFactory, and SwitchParameterFactory serves pad, phantom power, phase and
        /// low-cut enable.
        /// </summary>
        private static readonly Dictionary
            <AnalogueInputParameterId, Type>
            outputID =
                new Dictionary
                    <AnalogueInputParameterId, Type>() {
                        {AnalogueInputParameterId.Name, typeof (StringParameterFactory)},
                        {AnalogueInputParameterId.Label, typeof (StringParameterFactory)},
                        {AnalogueInputParameterId.ResetLabel, typeof (ResetLabelMacroDeviceParameter.Factory)},
                        {AnalogueInputParameterId.MeterSlot, typeof (MeterSlotParameterFactory)},
                        {AnalogueInputParameterId.SignalOverload, typeof (SignalOverloadFlagParameterFactory)},
                        {
                            AnalogueInputParameterId.PadSwitch, typeof (SwitchParameterFactory)
                        }, {
                            AnalogueInputParameterId.AnalogueInputMode,
                            typeof (AnalogueInputModeDeviceParameter.ParameterFactory)
                        }, {AnalogueInputParameterId.GainRange, typeof (GainParameterFactory)},
                        {AnalogueInputParameterId.DigitalGain, typeof (GainParameterFactory)}, {
                            AnalogueInputParameterId.PhantomPower, typeof (SwitchParameterFactory)
                        }, {
                            AnalogueInputParameterId.PhaseSwitch, typeof (SwitchParameterFactory)
                        }, {AnalogueInputParameterId.LowCutFrequency, typeof (IntParameterFactory)},
                        {AnalogueInputParameterId.LowCutEnable, typeof (SwitchParameterFactory)},
                        {AnalogueInputParameterId.Owner, typeof (OwnerNameDeviceParameter.Factory)}, {
                            AnalogueInputParameterId.OwnState,
                            typeof (LocalOwnershipStateDeviceParameter.Factory)
                        }, {
                            AnalogueInputParameterId.CompensatedGain, typeof (CompensatedGainParameterFactory)
                        },
                        {
                            AnalogueInputParameterId.CompensatingTrimGain, typeof (CompensatingTrimGainParameterFactory)
                        }, {
                            AnalogueInputParameterId.ResetGainCompensation,
                            typeof (Construction.ResetGainCompensationDeviceParameterFactory)
                        }, {
                            AnalogueInputParameterId.CompensatedDigitalGain,
                            typeof (CompensatedGainParameterFactory)
                        }, {
                            AnalogueInputParameterId.CompensatingTrimDigitalGain,
                            typeof (CompensatingTrimGainParameterFactory)
                        }, {
                            AnalogueInputParameterId.ResetDigitalGainCompensation,
                            typeof (Construction.ResetGainCompensationDeviceParameterFactory)
                        }, {AnalogueInputParameterId.SignalOverloadLatch, typeof (LatchingFlagDeviceParameter.Factory)},
                        {AnalogueInputParameterId.PhantomLimitLatch, typeof (LatchingFlagDeviceParameter.Factory)}
                    };

        /// <summary>
        /// Returns the same static table on every call, not a copy.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => outputID;
    }
}
