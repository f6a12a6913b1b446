/*
 * Holds one shared severity trace source named after the GpiIO namespace.
 */
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.GpiIO
{
  internal static class GpiIOTrace
  {
    public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof (GpiIO));
  }
}
