/*
 * Gives the Dante module parameter ids their factory types from one static map, which the
 * ParameterFactories override returns to every instance.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;

    using TempestDante.IODevice.Construction;
    using TempestDante.IODevice.Control;

    /// <summary>
    /// Maps the Dante module parameters to their factories.
    /// </summary>
    internal class FileSetMethodTree : ParameterFactoryLookup<DanteModuleParameterId>
    {
        /// <summary>
        /// Holds a single entry, so LatencyReportDispatch is the only id with a factory listed
        /// here, and it is built as a switch.
        /// </summary>
        private static readonly Dictionary<DanteModuleParameterId, Type> ParameterFactoryMap 
            = new Dictionary<DanteModuleParameterId, Type>
                                                     {
                                                         { DanteModuleParameterId.LatencyReportDispatch, typeof(SwitchParameterFactory)},
            };

        protected override Dictionary<DanteModuleParameterId, Type> ParameterFactories
        {
            // Returns the shared map, not a copy.
            get { return ParameterFactoryMap; }
        }
    }
}
