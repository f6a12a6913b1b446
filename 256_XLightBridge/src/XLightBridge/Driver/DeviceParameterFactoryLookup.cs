/*
 * Maps device parameter ids to factory types for this device, through a dictionary that the base
 * reads via ParameterFactories.
 */
namespace XLightBridge.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice.Control;
    using PRIRORA.XLightBridge;

    internal class DeviceParameterFactoryLookup :
        ParameterFactoryLookup<DeviceParameterId>
    {
        public DeviceParameterFactoryLookup()
        {
        }

        /// <summary>
        /// Static, so every lookup instance shares the same map; it is created empty.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
            new Dictionary<DeviceParameterId, Type>();

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;
    }
}
