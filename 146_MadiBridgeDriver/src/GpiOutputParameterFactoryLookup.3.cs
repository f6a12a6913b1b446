using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Provides the ability to lookup parameter factories for those parameters
    /// that are assigned to a GPI output.
    /// </summary>
    /// <seealso cref="ParameterFactoryLookup{TParameterId}" />
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// Gets the parameter factories.
        /// </summary>
        /// <value>
        /// The parameter factories.
        /// </value>
        private static readonly Dictionary<GpiOutputParameterId, Type> factories =
            new Dictionary<GpiOutputParameterId, Type>
            {
                {GpiOutputParameterId.Switch, typeof(SwitchParameterFactory)},
                {GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)},
                {GpiOutputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}
            };

        /// <seealso cref="ParameterFactoryLookup{TParameterId}" />
        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            // Outputs add owner name and local ownership state because GpiOutput is ownable, while
            // inputs have only the switch.
            get { return factories; }
        }
    }
}
