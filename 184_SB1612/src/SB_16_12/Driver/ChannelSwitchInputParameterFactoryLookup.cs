/*
 * Gives the base lookup the factory for the single channel switch input parameter, SrcInput, which
 * is created through SwitchParameterFactory. Any other id has no entry in this table.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal sealed class ChannelSwitchInputParameterFactoryLookup : ParameterFactoryLookup<ChannelSwitchInputParameterId>
    {
        #region Constructors and destructors

        private static readonly Dictionary<ChannelSwitchInputParameterId, Type> parameterFactories = new Dictionary<ChannelSwitchInputParameterId, Type>
        {
            { ChannelSwitchInputParameterId.SrcInput, typeof(SwitchParameterFactory)},
        };

        protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
