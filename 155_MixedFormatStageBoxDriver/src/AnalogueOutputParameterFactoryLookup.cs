/*
 * Maps the analogue output parameter ids 0 to 5 to their factory types. These cover labels, label
 * reset, metering, overload and a switch. Unlike the analogue input tables, it has no ownership or
 * latching-flag entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// The entries match the digital output table. Keys are numeric casts that must track
        /// AnalogueOutputParameterId, and one static map is shared.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>() {
            {
                (AnalogueOutputParameterId)0,
                typeof(StringParameterFactory)
            },
            {
                (AnalogueOutputParameterId)1,
                typeof(StringParameterFactory)
            },
            {
                (AnalogueOutputParameterId)2,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                (AnalogueOutputParameterId)3,
                typeof(MeterSlotParameterFactory)
            },
            {
                (AnalogueOutputParameterId)4,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                (AnalogueOutputParameterId)5,
                typeof(SwitchParameterFactory)
            }
        };

        /// <summary>
        /// Returns the shared static map itself.
        /// </summary>
        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return AnalogueOutputParameterFactoryLookup.factories;
            }
        }
    }
}
