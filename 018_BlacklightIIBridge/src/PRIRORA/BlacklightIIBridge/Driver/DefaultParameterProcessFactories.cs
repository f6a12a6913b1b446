/*
 * Gives the ParameterFactoryLookup base an empty static map for device parameter ids, so this
 * lookup holds no factory type for any id.
 */
using PRIRORA.IODevice.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.BlacklightIIBridge.Driver
{
    class DefaultParameterProcessFactories : ParameterFactoryLookup<DeviceParameterId>
    {
        static readonly Dictionary<DeviceParameterId, Type> factories 
            = new Dictionary<DeviceParameterId, Type>();

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => factories;
    }
}
