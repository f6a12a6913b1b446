/*
 * Maps the two channel-switch input parameter ids to their factory types and exports the lookup as
 * one shared part.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.SB_32_24;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_32_24.Driver;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Shared export under the ParameterFactoryLookup contract.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))][PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ChannelSwitchInputParameterFactoryLookup : ParameterFactoryLookup<ChannelSwitchInputParameterId>
	{
		/// <summary>
		/// Both Value and Unipolar are built by SwitchParameterFactory.
		/// </summary>
		static readonly Dictionary<ChannelSwitchInputParameterId, Type> factories = new Dictionary<ChannelSwitchInputParameterId, Type>
		{
			{ ChannelSwitchInputParameterId.Value, typeof(SwitchParameterFactory) },
			{ ChannelSwitchInputParameterId.Unipolar, typeof(SwitchParameterFactory) }
		};

		/// <summary>
		/// Returns the static map, not a copy.
		/// </summary>
		protected override Dictionary<ChannelSwitchInputParameterId, Type> ParameterFactories => factories;
	}
}
