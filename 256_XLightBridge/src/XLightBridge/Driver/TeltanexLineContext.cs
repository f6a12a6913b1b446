/*
 * Provides a ParameterFactoryLookup keyed by DiagnosticEventParameterId, with one entry mapping
 * EventCount to the factory type EventCountDeviceParameter.Factory.
 */
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.XLightBridge;


// ReSharper disable once CheckNamespace
namespace XLightBridge.Driver
{
    internal sealed class TeltanexLineContext : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Static and readonly, so one dictionary is built when the type is initialized and shared
        /// by all instances.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, System.Type> captionID =
            new Dictionary<DiagnosticEventParameterId, System.Type>()
            {
                { DiagnosticEventParameterId.EventCount, typeof( EventCountDeviceParameter.Factory ) }
            };


        protected override Dictionary<DiagnosticEventParameterId, System.Type> ParameterFactories
        {
            get
            {
                // Returns that shared instance on every call rather than a new dictionary.
                return captionID;
            }
        }
    }
}
