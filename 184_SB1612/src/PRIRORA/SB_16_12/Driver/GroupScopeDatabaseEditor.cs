/*
 * Registers one factory type, SwitchParameterFactory, for the only listed channel switch input
 * parameter id, Switch, and hands the table to the ParameterFactoryLookup base.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.SB_16_12.Driver {
    internal sealed class GroupScopeDatabaseEditor : ParameterFactoryLookup<ChannelSwitchInputParameterId> {
        /// <summary>
        /// Any other id of this enum has no entry in this table.
        /// </summary>
        private static readonly Dictionary<ChannelSwitchInputParameterId, Type> outputID =
            new Dictionary<ChannelSwitchInputParameterId, Type>() {
                {
                    ChannelSwitchInputParameterId.Switch, typeof (SwitchParameterFactory)
                }
            };

        protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories => outputID;
    }
}
