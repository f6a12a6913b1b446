/*
 * Holds the one trace source shared by all DiagnosticEvent instances, created at Information
 * level.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.IODevice
{
    public static class DiagnosticEventResources
    {
        public static readonly SeverityTraceSource TraceSource
            = new("TempestDante.IODevice.DiagnosticEvent", SourceLevels.Information);
    }
}
