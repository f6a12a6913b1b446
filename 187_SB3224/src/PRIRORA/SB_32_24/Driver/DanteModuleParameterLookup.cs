/*
 * Gives the Dante module a one-entry factory table: SampleRateConversion is built by
 * SwitchParameterFactory, and the static table is shared by every instance of the lookup.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
	internal class DanteModuleParameterLookup : ParameterFactoryLookup<DanteModuleParameterId>
	{
		public DanteModuleParameterLookup()
		{
		}

		private static readonly Dictionary<DanteModuleParameterId, Type> parameterFactories = new Dictionary<DanteModuleParameterId, Type>
		{
			{ DanteModuleParameterId.SampleRateConversion, typeof(SwitchParameterFactory) }
		};

		protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
}
