/*
 * Maps GPI output parameter IDs to the factory type that builds each parameter. The map is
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
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// Muting is the only entry and uses SwitchParameterFactory, so no other
        /// GpiOutputParameterId has a factory in this map.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories
            = new Dictionary<GpiOutputParameterId, Type>
              {
                  {
                      GpiOutputParameterId.Muting, typeof (SwitchParameterFactory)
                  }
              };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            // Returns the same static dictionary on every call, not a copy.
            get { return parameterFactories; }
        }
    }
}
