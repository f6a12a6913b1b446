/*
 * Provides one shared, assembly-internal SeverityTraceSource named "GpiIO", created once at type
 * initialization.
 */
using PRIRORA.Severity;

namespace PRIRORA.GpiIO {

    #region GpiIOTrace

    internal static class GpiIOTrace {
        public static readonly SeverityTraceSource Source = new SeverityTraceSource("GpiIO");
    }

    #endregion
}
