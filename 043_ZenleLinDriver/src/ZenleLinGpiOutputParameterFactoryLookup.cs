/*
 * Maps GPI output parameter ids to factory types: State uses the generic switch factory, and
 * OwnerName and LocalOwnershipState add the ownership parameters that GPI inputs lack.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Control;

namespace ZenleLin.Driver
{
    internal sealed class ZenleLinGpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        public ZenleLinGpiOutputParameterFactoryLookup()
        { }

        /// <summary>
        /// Static and shared by every instance; an id not listed here gets no factory from this
        /// map.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = new Dictionary<GpiOutputParameterId, Type>()
        {
            { GpiOutputParameterId.State, typeof(SwitchParameterFactory) },
            { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { GpiOutputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
        };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
