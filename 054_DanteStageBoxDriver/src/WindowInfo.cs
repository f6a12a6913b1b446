/*
 * Exported once per MEF container as the parameter factory lookup for GPI output parameter ids.
 * State is built by SwitchParameterFactory, while OwnerName and OwnershipState use the same
 * ownership factory types that the device-level lookup assigns to its own owner-name and
 * ownership-state ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class WindowInfo : PRIRORA.IODevice.Control.ParameterFactoryLookup<GpiOutputParameterId>
    {
        public WindowInfo()
        {}

        /// <summary>
        /// Static, so all instances share these three mappings; adding an output id needs an entry
        /// here.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> categoryHeader = new Dictionary<GpiOutputParameterId, Type>
        {
            {GpiOutputParameterId.State, typeof (SwitchParameterFactory)},
            {GpiOutputParameterId.OwnerName, typeof (OwnerNameDeviceParameter.Factory)},
            {GpiOutputParameterId.OwnershipState, typeof (LocalOwnershipStateDeviceParameter.Factory)}
        };

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories => categoryHeader;
    }
}
