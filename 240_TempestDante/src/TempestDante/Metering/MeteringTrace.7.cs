using PRIRORA.Severity;

namespace TempestDante.Metering
{
    /// <summary>
    /// Provides trace services.
    /// </summary>
    static class MeteringTrace
    {
        #region Constants
        /// <summary>
        /// Identifies the metering category source
        /// </summary>
        public static readonly SeverityTraceSource Source = new SeverityTraceSource("TempestDante.Metering");
        #endregion
    }
}
