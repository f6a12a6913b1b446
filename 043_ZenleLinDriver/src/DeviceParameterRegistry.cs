/*
 * Registers the factory type for each device parameter id and hands that map to the base registry
 * through the overridden TestStream property; MEF exports it as one shared instance.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.ZenleLin;
#endregion

namespace ZenleLin.Driver
{
	[Export(typeof(ConfigTypeRegistryTree))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class DeviceParameterRegistry : PageSetRegistryTree<DeviceParameterId>
	{
		/// <summary>
		/// Static, so every instance returns this same single-entry map.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
			new Dictionary<DeviceParameterId, Type>
			{
				{DeviceParameterId.SwitchParam, typeof(SwitchParameterFactory)},
			};

		protected override Dictionary<DeviceParameterId, Type> TestStream
		{
			get { return parameterFactories; }
		}
	}
}
