using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.XLightBridge;
using System;
using System.Collections.Generic;

namespace XLightBridge.Driver
{
	/// <summary>
	/// This class creates an index for lookup between device parameter Ids and the
	/// correct parameters to generate for each Id.
	/// </summary>
	internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
	{
		/// <summary>
		/// Empty table, so no device parameter id maps to a factory type here. It is static, so
		/// every instance shares this one dictionary.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
			new Dictionary<DeviceParameterId, Type>();

		public DeviceParameterFactoryLookup()
		{
		}

		protected override Dictionary<DeviceParameterId, Type> ParameterFactories
		{
			get
			{
				return parameterFactories;
			}
		}
	}
}
