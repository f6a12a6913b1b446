/*
 * Maps each device-level parameter id to the factory type that creates it. The ids include mute,
 * tone, overload summaries, test modes, fan speed, device reset and the domain-ownership macros.
 * The static table is shared by all instances and reaches the base lookup through
 * ParameterFactories. The class is not sealed, so subclasses inherit the same table.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Sample.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    class PartitionTokenEditorSerializer : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Each ownership macro appears twice, as a plain id and as an Overload id, and both forms
        /// map to the same factory type. These are OwnAllUnownedDomains, OwnOrTakeAllDomains and
        /// ReleaseAllOwnedDomains. OverloadSummaryFlag and OwnOrTakeAllDomainsOverload use
        /// MultiSwitchStateParameterFactory, while PreAmpsOverloadSummaryFlag and
        /// OwnershipOverloadSummaryFlag use LogicalOrParameterFactory.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>
		{
			{ DeviceParameterId.DeviceMasterMute, typeof(IntParameterFactory) },
			{ DeviceParameterId.OneKHzTone, typeof(SwitchParameterFactory) },
			{ DeviceParameterId.PreAmpsOverloadSummaryFlag, typeof(LogicalOrParameterFactory) },
			{ DeviceParameterId.OverloadSummaryFlag, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.OwnOrTakeAllDomainsOverload, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.OwnershipOverloadSummaryFlag, typeof(LogicalOrParameterFactory) },
			{ DeviceParameterId.OwnerNameInfo, typeof(OwnerNameDeviceParameter.Factory) },
			{ DeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ DeviceParameterId.OwnAllUnownedDomainsMacroOverload, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.OwnOrTakeAllDomainsMacroOverload, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.ReleaseAllOwnedDomainsMacroOverload, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.TestOperationModes, typeof(MultiSwitchStateParameterFactory) },
			{ DeviceParameterId.OwnAllUnownedDomainsMacro, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.OwnOrTakeAllDomainsMacro, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.ReleaseAllOwnedDomainsMacro, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
			{ DeviceParameterId.PreampFanSpeed, typeof(SwitchParameterFactory) },
			{ DeviceParameterId.ResetDeviceMacro, typeof(ResetDeviceMacroDeviceParameter.Factory) }
		};

		protected override Dictionary<DeviceParameterId, Type> ParameterFactories
		{
			get { return factories; }
		}
	}
}
