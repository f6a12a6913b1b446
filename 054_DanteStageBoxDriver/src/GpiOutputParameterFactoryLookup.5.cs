/*
 * Exports to MEF a lookup that maps GPI output parameter ids to factory types. The output's
 * asserted state is built as a switch, and its ownership parameters reuse the device-level
 * owner-name and local-ownership-state factories.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    [System.ComponentModel.Composition.Export(typeof(ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class GpiOutputParameterFactoryLookup : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// Three entries; adding an id needs a matching enum member and a new, unique key here.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = new Dictionary<GpiOutputParameterId, Type>
        {
            { GpiOutputParameterId.Asserted, typeof(SwitchParameterFactory)},
            { GpiOutputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)},
            { GpiOutputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)}
        };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
