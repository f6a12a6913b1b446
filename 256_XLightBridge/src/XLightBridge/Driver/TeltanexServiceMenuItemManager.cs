/*
 * Device parameter lookup whose factory table is empty, so no device parameter ID maps to a
 * factory type.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;

using PRIRORA.XLightBridge;

namespace XLightBridge.Driver
{
    internal class TeltanexServiceMenuItemManager : ParameterFactoryLookup<DeviceParameterId>
    {
        private static readonly Dictionary<DeviceParameterId, Type> wrapperLength = new Dictionary<DeviceParameterId, Type>
        {
        };

        /// <summary>
        /// Every access returns the same static empty dictionary, not a new one.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get { return wrapperLength; } }
    }
}
