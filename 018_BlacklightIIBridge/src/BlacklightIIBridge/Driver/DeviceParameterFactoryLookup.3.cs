/*
 * Gives the base lookup a map from device parameter ids to factory types, but the map is empty, so
 * no id has a factory here.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.IODevice.Control;

namespace BlacklightIIBridge.Driver
{
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        public DeviceParameterFactoryLookup()
        {
        }

        /// <summary>
        /// Static, so every instance shares this one map.
        /// </summary>
        static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>
        {
        };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => factories;
    }
}
