namespace PRIRORA.GpiIO
{
    /// <summary>
    /// The Gpio logging source.
    /// </summary>
    internal static class GpioLog
    {
        #region Static Fields
        /// <summary>
        /// The log.
        /// </summary>
        public static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("GpiIO");

        #endregion
    }
}
