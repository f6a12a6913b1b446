/*
 * Supplies ParameterFactoryLookup with the table mapping each DeviceParameterId to a factory type.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.IODevice.Control;

namespace BlacklightIIBridge.Driver {

    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId> {
        /// <summary>
        /// Static and created empty, so every instance shares this one table.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>();

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
            => parameterFactories;
    }
}
