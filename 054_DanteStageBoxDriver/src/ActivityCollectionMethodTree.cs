/*
 * Maps the diagnostic event parameter id Count to the factory type
 * EventCountDeviceParameter.Factory. The mapping reaches the ParameterFactoryLookup base class
 * through the ParameterFactories override.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class ActivityCollectionMethodTree : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Built once when the type initializes and shared by every instance; it holds just that
        /// one entry.
        /// </summary>
        static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.Count, typeof(EventCountDeviceParameter.Factory) },
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
