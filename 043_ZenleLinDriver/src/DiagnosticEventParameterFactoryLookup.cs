using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.ZenleLin.Driver
{
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        public DiagnosticEventParameterFactoryLookup()
        {
        }

        /// <summary>
        /// EventCount is the only parameter with a factory here, so ids not in this map have no
        /// factory in this lookup.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> Factories =
            new Dictionary<DiagnosticEventParameterId, Type>
            {
                {
                    DiagnosticEventParameterId.Count,
                    typeof (EventCountDeviceParameter.Factory)
                    }
            };

        /// <summary>
        /// Returns the same static dictionary every time, shared across all instances.
        /// </summary>
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get { return Factories; }
        }
    }
}
