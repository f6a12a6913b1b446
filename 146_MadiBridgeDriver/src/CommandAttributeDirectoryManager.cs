/*
 * Maps each device-level parameter id to the factory type that builds its parameter. The six
 * entries are owner name, local ownership state, three whole-domain ownership commands and a reset
 * macro, and the lookup base class reads them through the overridden property.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver {
	internal class CommandAttributeDirectoryManager : ParameterFactoryLookup<DeviceParameterId> {
		/// <summary>
		/// Built once and shared by every instance of this class.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type> {
			{
				DeviceParameterId.OwnerName,
				typeof(OwnerNameDeviceParameter.Factory)
			},
			{
				DeviceParameterId.LocalOwnershipState,
				typeof(LocalOwnershipStateDeviceParameter.Factory)
			},
			{
				DeviceParameterId.OwnAllUnownedDomains,
				typeof(OwnAllUnownedDomainsDeviceParameter.Factory)
			},
			{
				DeviceParameterId.OwnOrTakeAllDomains,
				typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)
			},
			{
				DeviceParameterId.ReleaseAllOwnedDomains,
				typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)
			},
			{
				DeviceParameterId.ResetDeviceMacro,
				typeof(ResetDeviceMacroDeviceParameter.Factory)
			}
		};

		/// <summary>
		/// Hands back the shared static table itself, not a copy, so any change made through it is
		/// seen by every instance.
		/// </summary>
		protected override Dictionary<DeviceParameterId, Type> ParameterFactories {
			get {
				return parameterFactories;
			}
		}
	}
}
