/*
 * Tells the parameter construction code which factory type builds each device-level parameter,
 * keyed by DeviceParameterId; the base lookup reads the map through the overridden property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace ZenleLin.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class DeviceParameterFactories : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Built once and shared by every instance: the trace LED state uses the switch factory,
        /// and each of the three criteria ids gets its own ownership factory.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> ParameterFactoriesInstance = new Dictionary<DeviceParameterId, Type>
                    {
                          { DeviceParameterId.TraceLedState, typeof(SwitchParameterFactory) }
                        , { DeviceParameterId.ActiveCriteria, typeof(OwnAllUnownedDomainsDeviceParameter.Factory) }
                        , { DeviceParameterId.EngineCriteria, typeof(OwnOrTakeAllDomainsDeviceParameter.Factory) }
                        , { DeviceParameterId.RoutineCriteria, typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory) }
                    };
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get { return ParameterFactoriesInstance; } }
    }
}
