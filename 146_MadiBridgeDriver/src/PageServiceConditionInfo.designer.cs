namespace MadiBridge.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;
    using PRIRORA.MadiBridge.Annotations;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.MadiBridge;
    using PRIRORA.MadiBridge.Driver;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    /// <summary>
    /// Use this class to instrument your driver for its Device Schema.
    /// </summary>
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PageServiceConditionInfo : ParameterFactoryLookup<DeviceParameterId>
    {
        static readonly Dictionary<DeviceParameterId, Type> activeManager =
               new Dictionary<DeviceParameterId, Type>
               {
{DeviceParameterId.OWNER_NAME, typeof(OwnerNameDeviceParameter.Factory)},
               {DeviceParameterId.LOCAL_OWNERSHIP_STATE, typeof(LocalOwnershipStateDeviceParameter.Factory)},
               {DeviceParameterId.OWN_ALL_UNOWNED_DOMAINS, typeof(OwnAllUnownedDomainsDeviceParameter.Factory)},
               {DeviceParameterId.OWN_OR_TAKE_ALL_DOMAINS, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)},
               {DeviceParameterId.RELEASE_ALL_OWNED_DOMAINS, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)},
               };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get { return PageServiceConditionInfo.activeManager; }
        }
    }
}
