/*
 * Maps each parameter id of a mic-capable analogue input to its factory type, making this the
 * largest of the input tables. Ids 0 to 5 match the other input tables. Ids 6 to 10 add an input
 * mode, gain, two more switches and an integer parameter. Ownership and the latching flag follow
 * at ids 11 to 13.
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
    internal sealed class AnalogueInputWithMicParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputWithMicParameterId>
    {
        /// <summary>
        /// SwitchParameterFactory serves ids 5, 8 and 9, so one factory type can back several
        /// parameters. Each key is a numeric cast that must line up with
        /// AnalogueInputWithMicParameterId. One static map is shared by every instance.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithMicParameterId, Type> factories = new Dictionary<AnalogueInputWithMicParameterId, Type>() {
            {
                (AnalogueInputWithMicParameterId)0,
                typeof(StringParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)1,
                typeof(StringParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)2,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                (AnalogueInputWithMicParameterId)3,
                typeof(MeterSlotParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)4,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)5,
                typeof(SwitchParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)6,
                typeof(AnalogueInputModeDeviceParameter.ParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)7,
                typeof(GainParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)8,
                typeof(SwitchParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)9,
                typeof(SwitchParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)10,
                typeof(IntParameterFactory)
            },
            {
                (AnalogueInputWithMicParameterId)11,
                typeof(OwnerNameDeviceParameter.Factory)
            },
            {
                (AnalogueInputWithMicParameterId)12,
                typeof(LocalOwnershipStateDeviceParameter.Factory)
            },
            {
                (AnalogueInputWithMicParameterId)13,
                typeof(LatchingFlagDeviceParameter.Factory)
            }
        };

        /// <summary>
        /// Returns the shared static map that the base class consults.
        /// </summary>
        protected override Dictionary<AnalogueInputWithMicParameterId, Type> ParameterFactories
        {
            get
            {
                return AnalogueInputWithMicParameterFactoryLookup.factories;
            }
        }
    }
}
