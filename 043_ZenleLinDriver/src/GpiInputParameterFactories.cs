/*
 * Maps the GPI input state parameter to the generic switch factory, so the base lookup builds an
 * input's state as a switch-style parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class GpiInputParameterFactories : ParameterFactoryLookup<GpiInputParameterId>
    {
        /// <summary>
        /// Static map shared by all instances; it holds a single entry.
        /// </summary>
        static readonly Dictionary<GpiInputParameterId, Type> ParameterFactoriesInstance = new Dictionary<GpiInputParameterId, Type>
                    {
                        { GpiInputParameterId.StateId, typeof(SwitchParameterFactory) }
                    };
        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories { get { return ParameterFactoriesInstance; } }
    }
}
