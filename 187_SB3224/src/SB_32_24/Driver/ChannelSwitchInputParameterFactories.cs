/*
 * Maps the two channel switch input parameter ids, enabled and channel connected, to
 * SwitchParameterFactory for the channel switch input lookup.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	sealed class ChannelSwitchInputParameterFactories : ParameterFactoryLookup<ChannelSwitchInputParameterId>
	{
		/// <summary>
		/// Both entries use the same switch factory, so the two parameters differ only by id, not
		/// by factory. The map is created once and shared by all instances through
		/// ParameterFactories.
		/// </summary>
		private static readonly Dictionary<ChannelSwitchInputParameterId, Type> parameterFactories = new Dictionary<ChannelSwitchInputParameterId, Type>()
		                                                                                     {
		                                                                                         {ChannelSwitchInputParameterId.LATE_IS_ENABLED, typeof (SwitchParameterFactory)},
		                                                                                         {ChannelSwitchInputParameterId.LATE_CHANNEL_CONNECTED, typeof (SwitchParameterFactory)}
		                                                                                     };

		protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories => parameterFactories;
	}
}
