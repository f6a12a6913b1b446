/*
 * Lookup from channel-switch input parameter ids to factory types. Both ids, PlusFourDbuOxSwitch
 * and HeadRoomExtension, are built by SwitchParameterFactory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    internal sealed class ContextDictionaryGroupAttribute : ParameterFactoryLookup<ChannelSwitchInputParameterId>
    {
        /// <summary>
        /// Built once at type initialization; adding the same key twice in this initializer would
        /// throw there.
        /// </summary>
        private static readonly Dictionary<ChannelSwitchInputParameterId, Type> parameterFactories = new Dictionary
            <ChannelSwitchInputParameterId, Type>() { {ChannelSwitchInputParameterId.PlusFourDbuOxSwitch, typeof(
            SwitchParameterFactory) }, {ChannelSwitchInputParameterId.HeadRoomExtension, typeof(SwitchParameterFactory)
            } };

        protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
