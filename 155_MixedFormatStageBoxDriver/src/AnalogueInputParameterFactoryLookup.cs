/*
 * Maps each parameter id of a plain analogue input to the factory type that creates it. Ids 0 to 8
 * cover labels, reset, metering, overload, a switch, ownership and a latching flag. The base class
 * reads the map through ParameterFactories.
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
    internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        /// <summary>
        /// Values are Type objects rather than instances. A single static map is shared by every
        /// lookup instance, and the numeric keys must line up with the enum's values.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>() {
            {
                (AnalogueInputParameterId)0,
                typeof(StringParameterFactory)
            },
            {
                (AnalogueInputParameterId)1,
                typeof(StringParameterFactory)
            },
            {
                (AnalogueInputParameterId)2,
                typeof(ResetLabelMacroDeviceParameter.Factory)
            },
            {
                (AnalogueInputParameterId)3,
                typeof(MeterSlotParameterFactory)
            },
            {
                (AnalogueInputParameterId)4,
                typeof(SignalOverloadFlagParameterFactory)
            },
            {
                (AnalogueInputParameterId)5,
                typeof(SwitchParameterFactory)
            },
            {
                (AnalogueInputParameterId)6,
                typeof(OwnerNameDeviceParameter.Factory)
            },
            {
                (AnalogueInputParameterId)7,
                typeof(LocalOwnershipStateDeviceParameter.Factory)
            },
            {
                (AnalogueInputParameterId)8,
                typeof(LatchingFlagDeviceParameter.Factory)
            }
        };

        /// <summary>
        /// Returns the shared static map itself, so any change made through this reference affects
        /// every instance.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories
        {
            get
            {
                return AnalogueInputParameterFactoryLookup.factories;
            }
        }
    }
}
