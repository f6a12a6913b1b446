/*
 * Maps the single diagnostic event parameter, Count, to EventCountDeviceParameter.Factory in a
 * static table shared by all instances.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        #region Constructors and destructors

        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.Count, typeof(EventCountDeviceParameter.Factory)},
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
