/*
 * Maps each device-level parameter id to the type of factory that builds its parameter, for four
 * ids: the split stream and three ownership actions. The class is exported under the
 * ParameterFactoryLookup contract as one shared part, and the generic base reads the table through
 * ParameterFactories.
 */
namespace ZenleLin.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.ZenleLin;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Static, so every instance returns this same table; SplitStream reuses the generic switch
        /// factory that GPI values also use.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> Factories = new Dictionary<DeviceParameterId, Type>
        {
            { DeviceParameterId.SplitStream, typeof(SwitchParameterFactory) },
            { DeviceParameterId.OwnAll, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) },
            { DeviceParameterId.OwnOrTakeAll, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) },
            { DeviceParameterId.ReleaseOwnership, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) },
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
