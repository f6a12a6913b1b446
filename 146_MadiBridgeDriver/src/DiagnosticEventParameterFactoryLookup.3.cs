using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Control;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Provides the ability to lookup parameter factories for diagnostic event parameters.
    /// </summary>
    [Export(typeof (ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Gets the parameter factories.
        /// </summary>
        /// <value>
        /// The parameter factories.
        /// </value>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> factories =
            new Dictionary<DiagnosticEventParameterId, Type>
            {
                {DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory)}
            };

        /// <seealso cref="ParameterFactoryLookup{TParameterId}"/>
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            // One entry only: the event count is the sole parameter each diagnostic event exposes,
            // and the map is shared by all instances.
            get { return factories; }
        }
    }
}
