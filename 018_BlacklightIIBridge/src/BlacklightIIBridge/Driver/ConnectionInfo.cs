namespace BlacklightIIBridge.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.BlacklightIIBridge;

    using PRIRORA.IODevice.Control;

    /// <summary>
    /// Provides device parameters based on <see cref="DeviceParameterId"/>. These parameters
    /// describe the driver state and actions.
    /// </summary>
    internal class ConnectionInfo : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// The parameter name map. The map key is the parameter ID.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type> { };

        /// <summary>Gets the parameter name map.</summary>
        /// <value>The parameter name map.</value>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                // The map is empty, so no device parameter id resolves to a factory here. It is
                // static and shared by all instances, so any entry added at runtime would show in
                // every lookup.
                return parameterFactories;
            }
        }
    }
}
