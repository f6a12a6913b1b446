/*
 * Builds diagnostic events for this driver by turning each event id and slot into the
 * device-specific DiagnosticEvent; the generic base decides when BuildOne is called.
 */
namespace XLightBridge.Driver
{
    using PRIRORA.WelveZo;
    using PRIRORA.SolraLor.Domains;

    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;
    using PRIRORA.XLightBridge;

    using PRIRORA.XLightBridge.Driver;

    internal sealed class DeviceDiagnosticEventsBuilder :
        DiagnosticEventsBuilder<DiagnosticEvent>
    {
        public DeviceDiagnosticEventsBuilder()
        {
        }

        protected override DiagnosticEvent BuildOne(EventId eventId, Slot slot)
        {
            return new DiagnosticEvent(eventId, slot);
        }
    }
}
