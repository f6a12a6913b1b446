/*
 * Supplies the factory table for GPI input parameters, where the single Value id is built by the
 * generic switch factory. The class is exported as a shared ParameterFactoryLookup part, and the
 * base reads the table via ParameterFactories.
 */
namespace ZenleLin.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.ZenleLin;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;

    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        /// <summary>
        /// Holds no ownership entries, unlike the GPI output table.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> Factories = new Dictionary<GpiInputParameterId, Type>
        {
            { GpiInputParameterId.Value, typeof(SwitchParameterFactory) },
        };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
