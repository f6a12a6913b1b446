/*
 * Gives the factory type for each device-level parameter id, so that the device's connection
 * address and connection status parameters can be built.
 */
using System;
using System.Collections.Generic;

using PRIRORA.ANI22;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.UtilsLib;

namespace ANI22.Driver
{
    /// <summary>
    /// Mapping of parameterType to factory to add.
    /// </summary>
    class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// The driver later reads ConnectionAddress as a string parameter and ConnectionStatus as a
        /// bool parameter.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> _mapping = new Dictionary<DeviceParameterId, Type>
        {
            {DeviceParameterId.ConnectionAddress, typeof (StringParameterFactory)},
            {DeviceParameterId.ConnectionStatus, typeof (SwitchParameterFactory)},
        };
        /// <summary>
        /// The base class looks up factories through this property, which returns the shared static
        /// table.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => _mapping;
    }
}
