/*
 * Maps GPI output parameter ids to factory types. IoState uses the same switch factory as the
 * inputs, and the owner name and local ownership state factories are added because outputs are
 * ownable.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace MadiBridge.Driver
{
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// This table is static and shared, and each id appears only once, since a duplicate key
        /// would throw when the type initialises.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> FactoryTypes = new Dictionary<GpiOutputParameterId, Type>
        {
            { GpiOutputParameterId.IoState, typeof(SwitchParameterFactory) },
            { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { GpiOutputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }
        };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories => FactoryTypes;
    }
}
