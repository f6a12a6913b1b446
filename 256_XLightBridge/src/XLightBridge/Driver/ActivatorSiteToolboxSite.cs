using PRIRORA.Utils.NameCodex;
using PRIRORA.IODevice.Control.Converter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity.Event;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.XLightBridge;
using PRIRORA.XLightBridge.Driver;
using PRIRORA.TempestDante.IODevice.Construction;
using DiagnosticEvent = PRIRORA.XLightBridge.Driver.DiagnosticEvent;

namespace XLightBridge.Driver
{
    /// <summary>
    /// Builds the <see cref="T:PRIRORA.XLightBridge.Driver.DiagnosticEvent"/> instances.
    /// </summary>
    internal sealed class ActivatorSiteToolboxSite : DiagnosticEventsBuilder<DiagnosticEvent>
    {
        /// <inheritdoc />
        public ActivatorSiteToolboxSite() : base()
        { }

        /// <inheritdoc/>
        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot) => new DiagnosticEvent(eventId, slot);
    }
}
