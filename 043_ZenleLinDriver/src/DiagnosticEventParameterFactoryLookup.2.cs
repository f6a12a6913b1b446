/*
 * Supplies the factory table for diagnostic event parameters, which holds only EventCount. The
 * class is exported as a shared ParameterFactoryLookup part, and the generic base reaches the
 * table through ParameterFactories.
 */
namespace ZenleLin.Driver
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.ZenleLin;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Control;

    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Static and shared by all instances; a new diagnostic parameter id needs an entry here to
        /// get a factory from this lookup.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> Factories = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) },
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
