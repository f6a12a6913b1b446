/*
 * Maps device-level parameter ids for the compensated device to their factory types, held in one
 * static table that ParameterFactories hands to the base lookup.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal class CompensatedDeviceParameterFactoryLookup : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        #region Constructors and destructors

        /// <summary>
        /// DanteChannelCount is a plain integer, while the used and network channel counts are
        /// built through LogicalOrParameterFactory. The table also carries ownership owner and
        /// state entries and an over-temperature switch.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> parameterFactories = new Dictionary<CompensatedDeviceParameterId, Type>
        {
            { CompensatedDeviceParameterId.DanteChannelCount, typeof(IntParameterFactory)},
            { CompensatedDeviceParameterId.UsedDanteChannelCount, typeof(LogicalOrParameterFactory)},
            { CompensatedDeviceParameterId.NetworkDanteChannelCount, typeof(LogicalOrParameterFactory)},
            { CompensatedDeviceParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            { CompensatedDeviceParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            { CompensatedDeviceParameterId.OverTemp, typeof(SwitchParameterFactory)},
        };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
