/*
 * Supplies the factory table for GPI output parameters. Value uses the generic switch factory,
 * while OwnerName and LocalOwnership use ownership parameter factories. The class is exported as a
 * shared ParameterFactoryLookup part that the base reads through ParameterFactories.
 */
namespace ZenleLin.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.ZenleLin;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// Static, so every instance returns this one table of three entries.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> Factories = new Dictionary<GpiOutputParameterId, Type>
        {
            { GpiOutputParameterId.Value, typeof(SwitchParameterFactory) },
            { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { GpiOutputParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory) },
        };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
