/*
 * Maps device-level parameter ids to the factory types that create them, for the base lookup to
 * read through the property. The entries cover ownership actions, overload and activity state,
 * metering and network bridging.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
    /// <summary>
    /// As a shared MEF part exported as ParameterFactoryLookup, a single instance serves every
    /// importer. The class is not sealed, unlike the digital-input and digital-output lookups.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( ParameterFactoryLookup ) )]
    internal class ContextConverterMemoryResolver : ParameterFactoryLookup<DeviceParameterId>
    {
        protected override Dictionary<DeviceParameterId, System.Type> ParameterFactories
                => _parameterFactories;

        /// <summary>
        /// IsActive and SignalOverload both use LogicalOrParameterFactory, and IsSupported and
        /// SignalOverloadFlag both use MultiSwitchStateParameterFactory. The three lock-domain ids
        /// each get their own nested Factory type. A duplicate key here would throw when the static
        /// field is first initialized.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, System.Type> _parameterFactories =
                new Dictionary<DeviceParameterId, System.Type>
                {
                    { DeviceParameterId.NetworkBridgingActive, typeof ( IntParameterFactory ) },
                    { DeviceParameterId.IsActive, typeof ( LogicalOrParameterFactory ) },
                    { DeviceParameterId.IsSupported, typeof ( MultiSwitchStateParameterFactory ) },
                    { DeviceParameterId.SignalOverload, typeof ( LogicalOrParameterFactory ) },
                    { DeviceParameterId.SignalOverloadFlag, typeof ( MultiSwitchStateParameterFactory ) },
                    { DeviceParameterId.OwnerName, typeof ( OwnerNameDeviceParameter.Factory ) },
                    { DeviceParameterId.LocalOwnershipState, typeof ( LocalOwnershipStateDeviceParameter.Factory ) },
                    { DeviceParameterId.OwnAllUnownedLockDomains, typeof ( OwnAllUnownedDomainsDeviceParameter.Factory ) },
                    { DeviceParameterId.OwnOrTakeAllOwnableLockDomains, typeof ( OwnOrTakeAllDomainsDeviceParameter.Factory ) },
                    { DeviceParameterId.ReleaseAllOwnedLockDomains, typeof ( ReleaseAllOwnedDomainsDeviceParameter.Factory ) },
                    { DeviceParameterId.MeterSlot, typeof ( ComparisonParameterFactory ) },
                    { DeviceParameterId.ReferenceLevelOffset, typeof ( SwitchParameterFactory ) },
                };
    }
}
