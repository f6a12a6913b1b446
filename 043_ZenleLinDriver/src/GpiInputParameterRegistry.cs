#region using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.ZenleLin;
using GpiInputParameterId = PRIRORA.ZenleLin.GpiInputParameterId;
#endregion

namespace ZenleLin.Driver
{
	/// <summary>
	/// Exported as a shared registry so GPI input parameter ids resolve to their factory types.
	/// </summary>
	[Export(typeof(ConfigTypeRegistryTree))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class GpiInputParameterRegistry : PageSetRegistryTree<GpiInputParameterId>
	{
		/// <summary>
		/// The alias in the using block pins GpiInputParameterId to the PRIRORA.ZenleLin type, so these
		/// keys are that enum.
		/// </summary>
		private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories =
			new Dictionary<GpiInputParameterId, Type>
			{
				{GpiInputParameterId.SwitchParam, typeof(SwitchParameterFactory)},
			};

		protected override Dictionary<GpiInputParameterId, Type> TestStream
		{
			get { return parameterFactories; }
		}
	}
}
