/*
 * Maps six digital-output parameter ids to the factory types that build their parameters, and
 * hands that table to the ParameterFactoryLookup base through the ParameterFactories override.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
#endregion

namespace SB_16_12.Driver
{
    internal sealed class StubOptionsConditionSet : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        /// One static read-only table is shared by every instance. UserBitmap and UserLabel both
        /// use StringParameterFactory, and any DigitalOutputParameterId not listed has no entry.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> parameterFactories = new Dictionary<DigitalOutputParameterId, Type>()
            {
                { DigitalOutputParameterId.UserBitmap, typeof(StringParameterFactory) },
                { DigitalOutputParameterId.UserLabel, typeof(StringParameterFactory) },
                { DigitalOutputParameterId.ConsoleDestinationMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
                { DigitalOutputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
                { DigitalOutputParameterId.ClippingFlags, typeof(SignalOverloadFlagParameterFactory) },
                { DigitalOutputParameterId.ConsoleMarkActive, typeof(SwitchParameterFactory) },
            };

        /// <summary>
        /// Returns the shared static table itself on each call, not a copy.
        /// </summary>
        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories => StubOptionsConditionSet.parameterFactories;
    }
}
