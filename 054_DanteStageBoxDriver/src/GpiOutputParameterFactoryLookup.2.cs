/*
 * Maps GPI output parameter ids to the factory types that build them, exposing that table to
 * ParameterFactoryLookup through the ParameterFactories override.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// Static, so all instances share one table; it holds factory Types, not factory instances,
        /// and has three entries, one switch and two ownership parameters.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = new Dictionary<GpiOutputParameterId, Type>
        {
            { GpiOutputParameterId.GpiOutput1SignalType, typeof(SwitchParameterFactory) },
            { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { GpiOutputParameterId.OwnerSessionState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
        };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
