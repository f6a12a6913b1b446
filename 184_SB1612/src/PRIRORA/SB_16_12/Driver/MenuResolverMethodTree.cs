/*
 * Gives the parameter ids of the Dante module with sample rate conversion their factory types,
 * from one static map that the ParameterFactories override returns to every instance.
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
    /// Maps the parameters of the Dante module with sample rate conversion to their factories.
    /// </summary>
    internal class MenuResolverMethodTree : ParameterFactoryLookup<DanteModuleWithSrcParameterId>
    {
        /// <summary>
        /// Both entries are built by SwitchParameterFactory. This map has no LatencyReportDispatch
        /// entry, which only the plain Dante module map lists. A repeated key would throw when the
        /// type is initialized.
        /// </summary>
        private static readonly Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactoryMap = new Dictionary<DanteModuleWithSrcParameterId, Type>
                                                     {
                                                         {
                                                             DanteModuleWithSrcParameterId.LogicalSource, typeof(SwitchParameterFactory)
                                                         },
                                                         {
                                                             DanteModuleWithSrcParameterId.LinkabilityDispatch, typeof(SwitchParameterFactory)
                                                         },
            };
        protected override Dictionary<DanteModuleWithSrcParameterId, Type> ParameterFactories
        {
            // Returns the shared dictionary, not a copy.
            get { return ParameterFactoryMap; }
        }
    }
}
