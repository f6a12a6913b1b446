/*
 * Maps each compensated analogue input parameter id to the factory type that the
 * ParameterFactoryLookup base reads via ParameterFactories. The table covers naming and labels,
 * metering and overload flags, input stage switches and gains, and ownership. It also gives both
 * the gain and the digital gain a compensated and compensating pair.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class MenuAttributeDatabaseEditor : ParameterFactoryLookup<CompensatedAnalogueInputParameterId> {
        /// <summary>
        /// Several ids share one factory type. SwitchParameterFactory serves pad, phantom power,
        /// phase and low-cut enable, and GainParameterFactory serves gain range, digital gain and
        /// both compensating gains. Unlike the uncompensated analogue input table in
        /// ToolbarTableDatabaseEditor, this one has no LowCutFrequency, no reset-compensation
        /// entries and no phantom limit latch, so those ids find nothing here.
        /// </summary>
        private static readonly Dictionary
            <CompensatedAnalogueInputParameterId, Type>
            outputID =
                new Dictionary<CompensatedAnalogueInputParameterId, Type>() {
                    {CompensatedAnalogueInputParameterId.Name, typeof (StringParameterFactory)},
                    {CompensatedAnalogueInputParameterId.Label, typeof (StringParameterFactory)},
                    {CompensatedAnalogueInputParameterId.ResetLabel, typeof (ResetLabelMacroDeviceParameter.Factory)},
                    {CompensatedAnalogueInputParameterId.MeterSlot, typeof (MeterSlotParameterFactory)},
                    {
                        CompensatedAnalogueInputParameterId.SignalOverload,
                        typeof (SignalOverloadFlagParameterFactory)
                    }, {CompensatedAnalogueInputParameterId.PadSwitch, typeof (SwitchParameterFactory)},
                    {
                        CompensatedAnalogueInputParameterId.AnalogueInputMode,
                        typeof (AnalogueInputModeDeviceParameter.ParameterFactory)
                    }, {CompensatedAnalogueInputParameterId.GainRange, typeof (GainParameterFactory)}, {
                        CompensatedAnalogueInputParameterId.DigitalGain, typeof (GainParameterFactory)
                    },
                    {CompensatedAnalogueInputParameterId.PhantomPower, typeof (SwitchParameterFactory)},
                    {CompensatedAnalogueInputParameterId.PhaseSwitch, typeof (SwitchParameterFactory)},
                    {CompensatedAnalogueInputParameterId.LowCutEnable, typeof (SwitchParameterFactory)},
                    {CompensatedAnalogueInputParameterId.Owner, typeof (OwnerNameDeviceParameter.Factory)}, {
                        CompensatedAnalogueInputParameterId.OwnState,
                        typeof (LocalOwnershipStateDeviceParameter.Factory)
                    },
                    {CompensatedAnalogueInputParameterId.CompensatedGain, typeof (CompensatedGainParameterFactory)},
                    {CompensatedAnalogueInputParameterId.CompensatingGain, typeof (GainParameterFactory)},
                    {CompensatedAnalogueInputParameterId.CompensatedDigitalGain, typeof (CompensatedGainParameterFactory)
                    },
                    {CompensatedAnalogueInputParameterId.CompensatingDigitalGain, typeof (GainParameterFactory)},
                    {CompensatedAnalogueInputParameterId.SignalOverloadLatch, typeof (LatchingFlagDeviceParameter.Factory)
                    }
                };

        /// <summary>
        /// Returns the same static table on every call, not a copy.
        /// </summary>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories => outputID;
    }
}
