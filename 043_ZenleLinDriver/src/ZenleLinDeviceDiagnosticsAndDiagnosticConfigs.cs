/*
 * Builds the driver's diagnostic events and supplies the factories for their parameters: the base
 * builder calls BuildOne for each event id and slot, and the lookup maps each diagnostic event
 * parameter id to a factory type.
 */
using System;
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace ZenleLin.Driver
{
    internal sealed class ZenleLinDeviceDiagnosticEventsBuilder : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public ZenleLinDeviceDiagnosticEventsBuilder()
        { }

        /// <summary>
        /// Creates a plain DiagnosticEvent for the given id and slot, with no driver-specific
        /// subtype.
        /// </summary>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }

    internal sealed class ZenleLinDeviceDiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        public ZenleLinDeviceDiagnosticEventParameterFactoryLookup()
        { }

        /// <summary>
        /// Static, so one map is shared by every lookup instance; EventCount is the only id mapped.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>()
        {
            { DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
        };

        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
    }
}
