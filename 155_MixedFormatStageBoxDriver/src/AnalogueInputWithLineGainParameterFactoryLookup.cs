/*
 * Maps each parameter id of an analogue input that has line gain to its factory type. The table
 * matches the plain analogue input table except for GainParameterFactory at id 6. That insertion
 * moves the owner-name, ownership-state and latching-flag factories to ids 7, 8 and 9.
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
    internal sealed class AnalogueInputWithLineGainParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputWithLineGainParameterId>
    {
        /// <summary>
        /// Keys are numeric casts, so each position must match
        /// AnalogueInputWithLineGainParameterId. Reusing the plain analogue input numbering past id
        /// 5 would give the wrong factory to ids 6 and up. One static map is shared by every
        /// instance.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithLineGainParameterId, Type> factories = new Dictionary<AnalogueInputWithLineGainParameterId, Type>() {
            {
                (AnalogueInputWithLineGainParameterId)0,
                typeof(StringParameterFactory)
            },
            {
                (AnalogueInputWithLineGainParameterId)1,
                typeof(StringParameterFactory)
            },
            {
                (AnalogueInputWithLineGainParameterId)2,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                (AnalogueInputWithLineGainParameterId)3,
                typeof(MeterSlotParameterFactory)
            },
            {
                (AnalogueInputWithLineGainParameterId)4,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                (AnalogueInputWithLineGainParameterId)5,
                typeof(SwitchParameterFactory)
            },
            {
                (AnalogueInputWithLineGainParameterId)6,
                typeof(GainParameterFactory)
            },
            {
                (AnalogueInputWithLineGainParameterId)7,
                typeof(OwnerNameDeviceParameter.Factory)
            },
            {
                (AnalogueInputWithLineGainParameterId)8,
                typeof(LocalOwnershipStateDeviceParameter.Factory)
            },
            {
                (AnalogueInputWithLineGainParameterId)9,
                typeof(LatchingFlagDeviceParameter.Factory)
            }
        };

        /// <summary>
        /// Hands the base class the shared static map, not a copy.
        /// </summary>
        protected override Dictionary<AnalogueInputWithLineGainParameterId, Type> ParameterFactories
        {
            get
            {
                return AnalogueInputWithLineGainParameterFactoryLookup.factories;
            }
        }
    }
}
