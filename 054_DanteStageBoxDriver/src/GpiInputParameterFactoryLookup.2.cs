/*
 * Exports to MEF a lookup that maps GPI input parameter ids to their factory types. It currently
 * covers only Mute, which uses the same switch factory as the device-level Mute.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    [System.ComponentModel.Composition.Export(typeof(ParameterFactoryLookup))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class GpiInputParameterFactoryLookup : ParameterFactoryLookup<GpiInputParameterId>
    {
        /// <summary>
        /// The only key here is Mute, built as a switch.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories = new Dictionary<GpiInputParameterId, Type>
        {
            {GpiInputParameterId.Mute, typeof (SwitchParameterFactory)}
        };

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
