/*
 * Exports through MEF one shared lookup that maps DiagnosticEventParameterId values to parameter
 * factory types; only EventCount is mapped, to EventCountDeviceParameter.Factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ParameterFactoryLookup))]
    internal sealed class ServerInfo
        : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
            new Dictionary<DiagnosticEventParameterId, Type>
            {
                { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) },
            };

        /// <summary>
        /// Hands the base the single static dictionary, so every instance and every read sees the
        /// same one-entry table.
        /// </summary>
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get
            {
                return parameterFactories;
            }
        }
    }
}
