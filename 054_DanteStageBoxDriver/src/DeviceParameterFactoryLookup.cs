using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace DanteStageBox.Driver
{
	/// <summary>
	/// Maps device-level parameters to their factories. The class is not sealed, so a subclass can
	/// supply a different map.
	/// </summary>
	internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
	{
		/// <summary>
		/// GainFalloffInDb, TrimFalloffInDb and FanSpeed are built by the same factories as the
		/// three ownership macros. Each factory builds what its type says, whatever the parameter
		/// is named.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId,Type> parameterFactories = new Dictionary<DeviceParameterId,Type>
		{
			{ DeviceParameterId.GroupSize, typeof(IntParameterFactory) },
			{ DeviceParameterId.SwitchBypassCompensation, typeof(SwitchParameterFactory) },
			{ DeviceParameterId.GroupMeterClipped, typeof(LogicalOrParameterFactory) },
			{ DeviceParameterId.ChannelMeterClipped, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.AdChannelMeterIsClipped, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.MeterClipped, typeof(LogicalOrParameterFactory) },
			{ DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ DeviceParameterId.OwnAllUnownedDomains, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.OwnOrTakeAllDomains, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.ReleaseAllOwnedDomains, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.GroupMeterPeak, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.GainFalloffInDb, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.TrimFalloffInDb, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.FanSpeed, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.IdentifySwitch, typeof(SwitchParameterFactory) },
			{ DeviceParameterId.ResetDeviceMacro, typeof(ResetDeviceMacroDeviceParameter.Factory) },
		};

		/// <summary>
		/// Returns the shared static map, so every lookup instance sees the same entries.
		/// </summary>
		protected override Dictionary<DeviceParameterId,Type> ParameterFactories { get { return parameterFactories; } }
	}
}
