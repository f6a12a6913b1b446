/*
 * Supplies a fixed table from GPI input parameter ids to the factory types that create them, and
 * hands it to the base lookup through the overridden property.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        /// <summary>
        /// Only IoState has an entry, so any other input id gets no factory from this lookup.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> FactoryTypes = new Dictionary<GpiInputParameterId, Type>
        {
            { GpiInputParameterId.IoState, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories => FactoryTypes;
    }
}
