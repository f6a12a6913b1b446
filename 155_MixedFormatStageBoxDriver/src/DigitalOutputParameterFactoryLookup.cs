/*
 * Maps digital output parameter ids 0 to 5 to their factory types, entry for entry the same as the
 * analogue output table. It has no ownership entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalOutputParameterFactoryLookup : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        /// Keys are numeric casts that must track DigitalOutputParameterId, and one static map is
        /// shared.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories = new Dictionary<DigitalOutputParameterId, Type>() {
            {
                (DigitalOutputParameterId)0,
                typeof(StringParameterFactory)
            },
            {
                (DigitalOutputParameterId)1,
                typeof(StringParameterFactory)
            },
            {
                (DigitalOutputParameterId)2,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                (DigitalOutputParameterId)3,
                typeof(MeterSlotParameterFactory)
            },
            {
                (DigitalOutputParameterId)4,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                (DigitalOutputParameterId)5,
                typeof(SwitchParameterFactory)
            }
        };

        /// <summary>
        /// Returns the shared static map itself.
        /// </summary>
        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return DigitalOutputParameterFactoryLookup.factories;
            }
        }
    }
}
