/*
 * Maps diagnostic event parameter IDs to the factory types that build them; only EventCount is
 * mapped, to the Factory type brought in by the static using.
 */
using System;
using System.Collections.Generic;

using static PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter;

using PRIRORA.IODevice.Control;

using PRIRORA.XLightBridge;

namespace XLightBridge.Driver
{
    internal sealed class SelectionSerializerMenuItemManager : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Static and shared by every instance; an ID missing from this table has no factory entry
        /// here.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> wrapperLength = new Dictionary<DiagnosticEventParameterId, Type>
        {
            { DiagnosticEventParameterId.EventCount, typeof(Factory) },
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories { get { return wrapperLength; } }
    }
}
