/*
 * Maps the six listed analogue output parameter ids to their factory types for the
 * ParameterFactoryLookup base: name and label strings, a label reset, a meter slot, an overload
 * flag and a pad switch.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class TreeNodeTableDatabaseEditor : ParameterFactoryLookup<AnalogueOutputParameterId> {
        /// <summary>
        /// There are no gain, phantom, ownership or compensation entries here, unlike the analogue
        /// input tables, so such ids find no factory in this table.
        /// </summary>
        private static readonly Dictionary
            <AnalogueOutputParameterId, Type>
            outputID =
                new Dictionary
                    <AnalogueOutputParameterId, Type>() {
                        {AnalogueOutputParameterId.Name, typeof (StringParameterFactory)},
                        {AnalogueOutputParameterId.Label, typeof (StringParameterFactory)},
                        {AnalogueOutputParameterId.ResetLabel, typeof (ResetLabelMacroDeviceParameter.Factory)},
                        {AnalogueOutputParameterId.MeterSlot, typeof (MeterSlotParameterFactory)},
                        {AnalogueOutputParameterId.SignalOverload, typeof (SignalOverloadFlagParameterFactory)},
                        {AnalogueOutputParameterId.PadSwitch, typeof (SwitchParameterFactory)}
                    };

        /// <summary>
        /// Returns the same static table on every call, not a copy.
        /// </summary>
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => outputID;
    }
}
