/*
 * Maps GPI input parameter ids to factory types; only State is mapped, with the generic switch
 * factory, and the static map is shared by every instance.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Control;

namespace ZenleLin.Driver
{
    internal sealed class ZenleLinGpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        public ZenleLinGpiInputParameterFactoryLookup()
        { }

        private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories = new Dictionary<GpiInputParameterId, Type>()
        {
            { GpiInputParameterId.State, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
