/*
 * Maps digital input parameter ids 0 to 7 to their factory types. These cover labels, label reset,
 * metering, overload, a switch and ownership. It matches the plain analogue input table minus the
 * latching-flag entry at id 8.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalInputParameterFactoryLookup : ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        /// Keys are numeric casts that must track DigitalInputParameterId. The owner-name and
        /// ownership-state factories sit at ids 6 and 7 here, which are the same ids they take in
        /// the plain analogue table. One static map is shared by every instance.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> factories = new Dictionary<DigitalInputParameterId, Type>() {
            {
                (DigitalInputParameterId)0,
                typeof(StringParameterFactory)
            },
            {
                (DigitalInputParameterId)1,
                typeof(StringParameterFactory)
            },
            {
                (DigitalInputParameterId)2,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                (DigitalInputParameterId)3,
                typeof(MeterSlotParameterFactory)
            },
            {
                (DigitalInputParameterId)4,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                (DigitalInputParameterId)5,
                typeof(SwitchParameterFactory)
            },
            {
                (DigitalInputParameterId)6,
                typeof(OwnerNameDeviceParameter.Factory)
            },
            {
                (DigitalInputParameterId)7,
                typeof(LocalOwnershipStateDeviceParameter.Factory)
            }
        };

        /// <summary>
        /// Returns the shared static map itself.
        /// </summary>
        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
        {
            get
            {
                return DigitalInputParameterFactoryLookup.factories;
            }
        }
    }
}
