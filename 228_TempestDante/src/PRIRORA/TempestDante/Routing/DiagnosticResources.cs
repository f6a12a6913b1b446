using System.Diagnostics;
using PRIRORA.Severity;


namespace PRIRORA.TempestDante.Routing {
/// <summary>
/// Shared trace source for routing diagnostics, logging at Information level and above by default.
/// </summary>
public static class DiagnosticResources
{
    /// <summary>
    /// The <see cref="SeverityTraceSource"/> for TempestDante.Routing.
    /// </summary>
    public static readonly SeverityTraceSource Trace = new SeverityTraceSource( "TempestDante.Routing", SourceLevels.Information );
}
} // namespace PRIRORA.TempestDante.Routing
