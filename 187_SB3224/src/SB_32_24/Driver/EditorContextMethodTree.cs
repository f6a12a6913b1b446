using System;
using System.Collections.Generic;

using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Control;

namespace SB_32_24.Driver
{

    /// <summary>
    /// Lookup class for device parameters.
    /// </summary>
    /// <seealso cref="ParameterFactoryLookup{ModuleParameterId}"/>
    internal class EditorContextMethodTree : ParameterFactoryLookup<DanteModuleParameterId>
    {
        /// <summary>
        /// Gets the lookup collection of parameter factories.
        /// </summary>
        /// <value>The parameter factories.</value>
        protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories
        {
            // The map is shared statically and holds a single entry. Any other
            // DanteModuleParameterId has no factory here, and the base lookup decides what happens
            // for such an id.
            get { return factories; }
        }

        /// <summary>
        /// Dictionary-based collection of parameter id/type pairs representing
        /// device parameters and their associated factory classes.
        /// </summary>
        private static readonly Dictionary<DanteModuleParameterId, Type> factories =
            new Dictionary<DanteModuleParameterId, Type>
            {
                { DanteModuleParameterId.SwitchIndexModuleParameter, typeof(SwitchParameterFactory) }
            };

    }

}
