// Stand-in for the D124 card firmware updater (a device job: updating the card's firmware
// flashes hardware, which this build does not do). It reports the update as not available and
// touches no device.
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib
{
    internal sealed class D124CardFirmwareUpdater
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("D124CardFirmwareUpdater", SourceLevels.Information);

        public D124CardFirmwareUpdater(Connection connection)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "{0} D124 card firmware update not available", connection.DisplayName);
        }
    }
}
