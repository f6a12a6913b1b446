/*
 * Supplies the factory type for each device-level parameter id, through a static table built once
 * and returned by the overridden property to every instance. Clear-all, reset-all-compensation and
 * recalibrate-all share the multi-switch-state factory. The two Any flags share the logical-or
 * factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Left unsealed. Every id in the compensated device lookup also appears here by name, but
	/// under a different enum. An entry shared by both is changed in each table separately.
	/// </summary>
	internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
	{
		/// <summary>
		/// The three GPO ownership macros are built by the same factories as the three channel
		/// ownership macros. Each factory builds what its type says, whatever the parameter is named.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId,Type> parameterFactories = new Dictionary<DeviceParameterId,Type>
		{
			{ DeviceParameterId.OperatingLevel, typeof(IntParameterFactory) },
			{ DeviceParameterId.AutoPadEnable, typeof(SwitchParameterFactory) },
			{ DeviceParameterId.AnySignalClipped, typeof(LogicalOrParameterFactory) },
			{ DeviceParameterId.AttentionClearAll, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.ResetAllGainCompensation, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.AnyAttentionEngaged, typeof(LogicalOrParameterFactory) },
			{ DeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ DeviceParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ DeviceParameterId.OwnAllUnownedChannels, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.OwnOrTakeAllChannels, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.ReleaseAllOwnedChannels, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.RecalibrateAll, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.OwnAllUnownedGpos, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.OwnOrTakeAllGpos, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.ReleaseAllOwnedGpos, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.DeviceProtect, typeof(SwitchParameterFactory) },
			{ DeviceParameterId.DeviceReset, typeof(ResetDeviceMacroDeviceParameter.Factory) },
		};

		/// <summary>
		/// Returns the static dictionary itself, so every instance sees the same seventeen entries.
		/// </summary>
		protected override Dictionary<DeviceParameterId,Type> ParameterFactories { get { return parameterFactories; } }
	}
}
