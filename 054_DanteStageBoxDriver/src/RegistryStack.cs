/*
 * Maps the three GPI output parameter ids to factories. The raw GPO state is a switch, and the
 * owner name and ownership state use the ownership factories. MEF exports the class as a shared
 * ParameterFactoryLookup, and the static table reaches the base class through ParameterFactories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class RegistryStack :
        ParameterFactoryLookup<GpiOutputParameterId>
    {
        static readonly Dictionary<GpiOutputParameterId, Type> _parameterFactories = new Dictionary<GpiOutputParameterId, Type>
        {
            { GpiOutputParameterId.GpoStateRaw, typeof(SwitchParameterFactory) },
            { GpiOutputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { GpiOutputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
        };

        /// <summary>
        /// Returns the static table itself rather than a copy.
        /// </summary>
        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories =>
            _parameterFactories;
    }
}
