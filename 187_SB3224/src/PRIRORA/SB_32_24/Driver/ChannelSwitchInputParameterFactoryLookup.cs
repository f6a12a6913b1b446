/*
 * Maps the two channel switch input parameter ids to their factory type and exports the table to
 * MEF as a shared ParameterFactoryLookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ChannelSwitchInputParameterFactoryLookup : ParameterFactoryLookup<ChannelSwitchInputParameterId>
    {
        /// <summary>
        /// Switch and CandidateSwitch are built by the same SwitchParameterFactory, so only the id
        /// tells the two parameters apart.
        /// </summary>
        private static readonly Dictionary<ChannelSwitchInputParameterId, Type> parameterFactories = new Dictionary<ChannelSwitchInputParameterId, Type>
        {
            { ChannelSwitchInputParameterId.Switch, typeof(SwitchParameterFactory) },
            { ChannelSwitchInputParameterId.CandidateSwitch, typeof(SwitchParameterFactory) },
        };

        protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
