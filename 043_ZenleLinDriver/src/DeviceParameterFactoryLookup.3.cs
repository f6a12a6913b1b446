/*
 * Maps device-level parameter IDs to the factory type that builds each parameter. The map is
 * exported through MEF under the non-generic ParameterFactoryLookup contract as one shared
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Control;

namespace ZenleLin.Driver
{
    /// <summary>
    ///     Parameter factory lookup service, which provides methods to get a class for the given parameter ID.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ParameterFactoryLookup))]
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// SamplingRate is the only entry, so no other DeviceParameterId has a factory in this map.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories
            = new Dictionary<DeviceParameterId, Type>
              {
                  {
                      DeviceParameterId.SamplingRate, typeof (SwitchParameterFactory)
                  }
              };

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            // Returns the same static dictionary on every call, not a copy.
            get { return parameterFactories; }
        }
    }
}
