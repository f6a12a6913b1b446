/*
 * Maps each device-wide parameter id to the factory type the base lookup uses: device id, clock
 * and sample-rate selectors, aggregate phantom and overload flags, domain ownership actions,
 * firmware comparison, identify and reset.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
	internal class DeviceParameterLookup : ParameterFactoryLookup<DeviceParameterId>
	{
		public DeviceParameterLookup()
		{
		}

		/// <summary>
		/// ClockSource and SampleRate both use MultiSwitchStateParameterFactory, while
		/// AnyPhantomPowerOn and AnySignalOverload use LogicalOrParameterFactory; the three domain
		/// actions each have their own nested Factory type. The static table is shared by all
		/// instances and must not repeat an id, or the type initializer throws.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
		{
			{ DeviceParameterId.DeviceId, typeof(IntParameterFactory) },
			{ DeviceParameterId.AnyPhantomPowerOn, typeof(LogicalOrParameterFactory) },
			{ DeviceParameterId.ClockSource, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.AnySignalOverload, typeof(LogicalOrParameterFactory) },
			{ DeviceParameterId.SampleRate, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.FirmwareVersionMatch, typeof(ComparisonParameterFactory) },
			{ DeviceParameterId.Identify, typeof(SwitchParameterFactory) },
			{ DeviceParameterId.ResetDevice, typeof(ResetDeviceMacroDeviceParameter.Factory) }
		};

		protected override Dictionary<DeviceParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
}
