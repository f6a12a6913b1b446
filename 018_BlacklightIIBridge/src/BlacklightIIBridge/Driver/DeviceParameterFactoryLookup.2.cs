/*
 * Gives the device parameter lookup an empty table, so no DeviceParameterId is mapped to a factory
 * type.
 */
using System;
using System.Collections.Generic;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;

namespace BlacklightIIBridge.Driver {
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId> {
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories {
            get { return parameterFactories; }
        }

        /// <summary>
        /// The static table is shared by every instance of this lookup.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
            new Dictionary<DeviceParameterId, Type>();            
    }


}
