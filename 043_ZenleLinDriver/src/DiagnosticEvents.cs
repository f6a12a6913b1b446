/*
 * Supplies the diagnostic-event side of the driver. SelectionFactory creates DiagnosticEvent
 * objects from an event id and slot when DatabaseCollection asks for its diagnostic-events
 * builder. SymbolInfo maps the single diagnostic-event parameter, EventCount, to its factory type.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.ZenleLin;
using System.Collections.Generic;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.IODevice;

namespace ZenleLin.Driver
{
    internal sealed class SelectionFactory : DiagnosticEventsBuilder<PRIRORA.ZenleLin.Driver.DiagnosticEvent>
    {
        public SelectionFactory()
        {
        }

        /// <summary>
        /// Only passes eventId and slot to the DiagnosticEvent constructor; any per-event logic
        /// lives in that type.
        /// </summary>
        protected override PRIRORA.ZenleLin.Driver.DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new PRIRORA.ZenleLin.Driver.DiagnosticEvent(eventId, slot);
        }
    }

    internal sealed class SymbolInfo : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        /// <summary>
        /// Holds a single entry, so EventCount is the only diagnostic-event parameter listed here.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, System.Type> _mapping =
            new Dictionary<DiagnosticEventParameterId, System.Type>
            {{
                    DiagnosticEventParameterId.EventCount,
                    typeof (EventCountDeviceParameter.Factory)
                }}
            ;

        public SymbolInfo()
        {
        }

        protected override Dictionary<DiagnosticEventParameterId, System.Type> ParameterFactories
        {
            get { return _mapping; }
        }
    }
}
