/*
 * Registers the factory type for each GPI output parameter id and gives that map to the base
 * registry through the overridden TestStream property; MEF exports it as one shared instance.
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
	internal sealed class GpiOutputParameterRegistry : PageSetRegistryTree<GpiOutputParameterId>
	{
		/// <summary>
		/// Static, so every instance returns this same map, whose only key is SwitchParam.
		/// </summary>
		private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories =
			new Dictionary<GpiOutputParameterId, Type>
			{
				{GpiOutputParameterId.SwitchParam, typeof(SwitchParameterFactory)},
			};

		protected override Dictionary<GpiOutputParameterId, Type> TestStream
		{
			get { return parameterFactories; }
		}
	}
}
