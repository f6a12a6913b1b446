/*
 * Exported once per MEF container, through the shared creation policy, as a parameter factory
 * lookup keyed by GPI input parameter ids. It maps each id it knows to the factory type that
 * builds that parameter, and here only Trigger is mapped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PRIRORA.IODevice.Control.ParameterFactoryLookup))]
    // ReSharper disable once ClassNeverInstantiated.Global
    internal sealed class StoreContext : PRIRORA.IODevice.Control.ParameterFactoryLookup<GpiInputParameterId>
    {
        public StoreContext()
        {}

        /// <summary>
        /// Static and readonly, so one map backs every instance; its single entry sends Trigger to
        /// SwitchParameterFactory.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> categoryHeader = new Dictionary<GpiInputParameterId, Type>
        {
            {GpiInputParameterId.Trigger, typeof (SwitchParameterFactory)}
        };

        /// <summary>
        /// Gives the base lookup the static map, so adding an id means adding an entry there.
        /// </summary>
        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories => categoryHeader;
    }
}
