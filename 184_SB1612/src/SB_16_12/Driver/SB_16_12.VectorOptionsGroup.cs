using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SB_16_12;

namespace SB_16_12.Driver
{
	/// <summary>
	/// Exposes the parameter factories of the device parameters.
	/// </summary>
	internal class DeviceParameterFactories : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_16_12.DeviceParameterId>
	{
		/// <summary>Constructor.</summary>
		public DeviceParameterFactories() {}
		
		/// <summary>
		/// Map of parameter IDs to parameter factory class types
		/// </summary>
		static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type> {
			{DeviceParameterId.LinkState, typeof(IntParameterFactory) },
			{DeviceParameterId.LabelLower, typeof(LogicalOrParameterFactory) },
			{DeviceParameterId.AssignmentTable, typeof(MultiSwitchStateParameterFactory) },
			{DeviceParameterId.LabelUpper, typeof(LogicalOrParameterFactory) },
			{DeviceParameterId.AssemblyTable, typeof(MultiSwitchStateParameterFactory) },
			{DeviceParameterId.OwnerName, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
			{DeviceParameterId.OwnershipState, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
			{DeviceParameterId.OwnAllUnownedDomains, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnAllUnownedDomainsDeviceParameter.Factory) },
			{DeviceParameterId.OwnOrTakeAllDomains, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnOrTakeAllDomainsDeviceParameter.Factory) },
			{DeviceParameterId.ReleaseAllOwnedDomains, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.ReleaseAllOwnedDomainsDeviceParameter.Factory) },
			{DeviceParameterId.ResetLabel, typeof(SwitchParameterFactory) },
			{DeviceParameterId.ResetDeviceMacro, typeof(PRIRORA.TempestDante.IODevice.Control.ResetDeviceMacroDeviceParameter.Factory) }
		};
		
		/// <summary>
		/// Map of parameter IDs to parameter factory class types
		/// </summary>
		protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get { return parameterFactories; } }
	}
}
