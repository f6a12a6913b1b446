/*
 * Maps diagnostic event parameter ids to the factory types that create their parameters; the base
 * lookup reads the map through ParameterFactories.
 */
namespace XLightBridge.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Control;

    using PRIRORA.XLightBridge;

    internal sealed class DiagnosticEventParameterIdFactoryLookup :
        ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        public DiagnosticEventParameterIdFactoryLookup()
        {
        }

        /// <summary>
        /// Shared by all instances; its one entry binds EventCount to the nested factory of
        /// EventCountDeviceParameter.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
            new Dictionary<DiagnosticEventParameterId, Type>()
            {
                { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
            };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
    }
}
