/*
 * Gives the diagnostic event parameter ids their factory types from one static map, which
 * ParameterFactories returns to every instance.
 */
namespace PRIRORA.SB_16_12.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;

    using TempestDante.IODevice.Control;

    /// <summary>
    /// Maps the diagnostic event parameters to their factories.
    /// </summary>
    internal sealed class StoreInfoMethodTree : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// EventCount is the only entry, so no other id has a factory listed here.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> ParameterFactoryMap = new Dictionary<DiagnosticEventParameterId, Type>
                                                     {
                                                         { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory)}
            };
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            // Returns the shared map itself, not a copy.
            get { return ParameterFactoryMap; }
        }
    }
}
