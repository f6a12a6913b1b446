/*
 * Supplies the ParameterFactoryLookup base with a static map from DeviceParameterId to factory
 * types; the map is created empty and nothing here adds entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.XLightBridge;

namespace XLightBridge.Driver
{
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        public DeviceParameterFactoryLookup()
        {
        }

        /// <summary>
        /// Static, so all instances of this lookup share one map.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
            new Dictionary<DeviceParameterId, Type>();

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;
    }
}
