/*
 * Maps eight digital-input parameter ids to factory types and passes the table to the
 * ParameterFactoryLookup base. The first six entries use the same factory types as the
 * digital-output table in StubOptionsConditionSet. The last two add owner-name and ownership-state
 * parameters.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
#endregion

namespace SB_16_12.Driver
{
    internal sealed class TeltanexStreamConditionSet : ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        /// Entries are types, not instances, so building this table creates no parameters. The
        /// collection initializer adds each key in turn, so a duplicate key would throw when the
        /// class is first initialised.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> parameterFactories = new Dictionary<DigitalInputParameterId, Type>()
            {
                { DigitalInputParameterId.UserBitmap, typeof(StringParameterFactory) },
                { DigitalInputParameterId.UserLabel, typeof(StringParameterFactory) },
                { DigitalInputParameterId.ConsoleDestinationMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
                { DigitalInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
                { DigitalInputParameterId.ClippingFlags, typeof(SignalOverloadFlagParameterFactory) },
                { DigitalInputParameterId.ConsoleMarkActive, typeof(SwitchParameterFactory) },
                { DigitalInputParameterId.OwnerNameMacro, typeof(OwnerNameDeviceParameter.Factory) },
                { DigitalInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            };

        /// <summary>
        /// Every instance sees this one static table.
        /// </summary>
        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories => TeltanexStreamConditionSet.parameterFactories;
    }
}
