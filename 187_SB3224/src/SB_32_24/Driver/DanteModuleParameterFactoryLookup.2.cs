using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.SB_32_24;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Dante status modules expose a single MajorAlarm switch; every other module id has no factory
	/// here.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))][PartCreationPolicy(CreationPolicy.Shared)]
	internal class DanteModuleParameterFactoryLookup : ParameterFactoryLookup<DanteModuleParameterId>
	{
		static readonly Dictionary<DanteModuleParameterId, Type> factories = new Dictionary<DanteModuleParameterId, Type>
		{
			{ DanteModuleParameterId.MajorAlarm, typeof(SwitchParameterFactory) }
		};

		protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories => factories;
	}
}
