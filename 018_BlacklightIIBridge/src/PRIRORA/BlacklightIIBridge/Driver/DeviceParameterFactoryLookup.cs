/*
 * Gives ParameterFactoryLookup a mapping from DeviceParameterId to factory types, and that mapping
 * has no entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Parameter factories.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary
            <DeviceParameterId, Type>();

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            // Returns the same static dictionary on every call, so all instances share one set of
            // entries.
            get { return parameterFactories; }
        }
    }
}
