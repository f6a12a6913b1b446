using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Provides the ability to lookup parameter factories for those parameters
    /// that are assigned to a GPI input.
    /// </summary>
    /// <seealso cref="ParameterFactoryLookup{TParameterId}" />
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        /// <summary>
        /// Gets the parameter factories.
        /// </summary>
        /// <value>
        /// The parameter factories.
        /// </value>
        private static readonly Dictionary<GpiInputParameterId, Type> factories =
            new Dictionary<GpiInputParameterId, Type>
            {
                {GpiInputParameterId.Switch, typeof(SwitchParameterFactory)},
            };

        /// <seealso cref="ParameterFactoryLookup{TParameterId}" />
        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            // GPI inputs expose only the switch state; unlike outputs they carry no ownership
            // parameters.
            get { return factories; }
        }
    }
}
