/*
 * Maps the Enable and SrcInput parameter ids of a channel switch input to the switch parameter
 * factory type.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    internal sealed class ChannelSwitchInputParameterFactoryLookup
        : ParameterFactoryLookup<ChannelSwitchInputParameterId>
    {
        /// <summary>
        /// Static, so every lookup instance shares this one dictionary, and ParameterFactories
        /// hands out that same instance rather than a copy.
        /// </summary>
        private static readonly Dictionary<ChannelSwitchInputParameterId, Type> factories = new Dictionary<ChannelSwitchInputParameterId, Type>
        {
            {
                ChannelSwitchInputParameterId.Enable,
                typeof(SwitchParameterFactory)
            },
            {
                ChannelSwitchInputParameterId.SrcInput,
                typeof(SwitchParameterFactory)
            }
        };

        protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
