/*
 * Maps each of five device-level ownership parameter ids to the factory type that creates that
 * parameter, and exposes the table to the base lookup through the ParameterFactories override. The
 * class is exported under the non-generic ParameterFactoryLookup contract as a shared part, so
 * every importer receives the one instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Provides the ability to lookup parameter factories for global parameters.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ParameterFactoryLookup))]
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Gets the parameter factories.
        /// </summary>
        /// <value>
        /// The parameter factories.
        /// </value>
        private static readonly Dictionary<DeviceParameterId, Type> factories =
            new Dictionary<DeviceParameterId, Type>
            {
                {DeviceParameterId.SetOwnerName, typeof (OwnerNameDeviceParameter.Factory)},
                {DeviceParameterId.LocalOwnershipState, typeof (LocalOwnershipStateDeviceParameter.Factory)},
                {DeviceParameterId.OwnAllUnownedDomains, typeof (OwnAllUnownedDomainsDeviceParameter.Factory)},
                {DeviceParameterId.OwnOrTakeAllDomains, typeof (OwnOrTakeAllDomainsDeviceParameter.Factory)},
                {DeviceParameterId.ReleaseAllOwnedDomains, typeof (ReleaseAllOwnedDomainsDeviceParameter.Factory)}
            };

        /// <seealso cref="ParameterFactoryLookup{TParameterId}"/>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            // Returns the same static dictionary on every call, so every instance shares one
            // table. Its values are factory types, not factory instances.
            get { return factories; }
        }
    }
}
