/*
 * Exported once per MEF container as the parameter factory lookup for device-level parameter ids.
 * Each id maps to the type of factory that builds it. Several ids share one factory type: Faults,
 * Alarms and DeviceList all map to MultiSwitchStateParameterFactory, AnyFault and AnyAlarm use
 * LogicalOrParameterFactory, and Status and AllListedDevicesOnLine use SwitchParameterFactory.
 * Each ownership command with a cascade target maps to the same factory as its plain form, so what
 * sets them apart is their id, not their factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    internal class ViewCollection : PRIRORA.IODevice.Control.ParameterFactoryLookup<DeviceParameterId>
    {
        public ViewCollection()
        {}

        /// <summary>
        /// Holds seventeen entries, and a repeated key here would make the collection initializer
        /// throw ArgumentException during type initialization. Reset uses a factory from the
        /// TempestDante control namespace.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> categoryHeader = new Dictionary<DeviceParameterId, Type>
        {
            {DeviceParameterId.DeviceClockLockState, typeof (IntParameterFactory)},
            {DeviceParameterId.Status, typeof (SwitchParameterFactory)},
            {DeviceParameterId.AnyFault, typeof (LogicalOrParameterFactory)},
            {DeviceParameterId.Faults, typeof (MultiSwitchStateParameterFactory)},
            {DeviceParameterId.Alarms, typeof (MultiSwitchStateParameterFactory)},
            {DeviceParameterId.AnyAlarm, typeof (LogicalOrParameterFactory)},
            {DeviceParameterId.OwnerName, typeof (OwnerNameDeviceParameter.Factory)},
            {DeviceParameterId.OwnershipState, typeof (LocalOwnershipStateDeviceParameter.Factory)},
            {DeviceParameterId.OwnAllUnownedDomains, typeof (OwnAllUnownedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.OwnOrTakeAllDomains, typeof (OwnOrTakeAllDomainsDeviceParameter.Factory)},
            {DeviceParameterId.ReleaseAllOwnedDomains, typeof (ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.DeviceList, typeof (MultiSwitchStateParameterFactory)},
            {DeviceParameterId.OwnAllUnownedDomainsWithCascadeTarget, typeof (OwnAllUnownedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.OwnOrTakeAllDomainsWithCascadeTarget, typeof (OwnOrTakeAllDomainsDeviceParameter.Factory)},
            {DeviceParameterId.ReleaseAllOwnedDomainsWithCascadeTarget, typeof (ReleaseAllOwnedDomainsDeviceParameter.Factory)},
            {DeviceParameterId.AllListedDevicesOnLine, typeof (SwitchParameterFactory)},
            {DeviceParameterId.ResetDeviceMacroParameter, typeof (PRIRORA.TempestDante.IODevice.Control.ResetDeviceMacroDeviceParameter.Factory)}
        };

        /// <summary>
        /// Hands the base lookup the shared static map; ids missing from it get no factory type
        /// from this class.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => categoryHeader;
    }
}
