/*
 * Supplies the lookup from device parameter ids to factory types that the ParameterFactoryLookup
 * base works from.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Composition;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Dante.Composition;
using PRIRORA.BlacklightIIBridge;

using PRIRORA.BlacklightIIBridge.Driver.Emulation;
using System.Collections.Generic;

namespace BlacklightIIBridge.Driver
{
	internal class EmulatorContext : ParameterFactoryLookup<DeviceParameterId>
	{
		/// <summary>
		/// Static, so every instance reads the same map; it starts with no entries, so no device
		/// parameter id resolves to a factory type here.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>();

		protected override Dictionary<DeviceParameterId, Type> ParameterFactories
		{
			get
			{
				return parameterFactories;
			}
		}
	}
}
