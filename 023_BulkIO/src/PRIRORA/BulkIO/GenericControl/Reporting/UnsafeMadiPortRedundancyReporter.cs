namespace PRIRORA.BulkIO.GenericControl.Reporting
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;

    /// <summary>
    /// Generates <see cref="StatusBar"/> messages if the port is unsafe (redundancy without lock).
    /// </summary>
    public class UnsafeMadiPortRedundancyReporter
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BulkIO.UnsafeMadiPortRedundancyReporter");

        /// <summary>
        /// MADI port to monitor redundancy lock status changes
        /// </summary>
        private readonly MadiPortDriver madiPortDriver;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnsafeMadiPortRedundancyReporter"/> class.
        /// </summary>
        /// <param name="madiPortDriver">
        /// The MADI port assigned to the active port assigner function.
        /// </param>
        public UnsafeMadiPortRedundancyReporter(MadiPortDriver madiPortDriver)
        {
            this.madiPortDriver = madiPortDriver;

            // The handler is never removed, so the driver keeps this reporter alive for as long as
            // the driver lives.
            this.madiPortDriver.LockStatusChanged += this.OnLockStatusChanged;
        }

        /// <summary>
        /// Method invoked when signal lock changes.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// Event information for SignalLock and SignalDrift change.
        /// </param>
        private void OnLockStatusChanged(object sender, IODevice.SignalLockEventArgs e)
        {
            this.ReportUnsafeRedundancy();
        }

        /// <summary>
        /// Sends a status message if the port has lost lock without a backup port
        /// </summary>
        private void ReportUnsafeRedundancy()
        {
            // the message only applies if the port is not locked

            if (this.madiPortDriver.LockStatus == PortLock.Locked)
            {
                return;
            }

            // the message only applies if the port has an enabled redundancy configuration

            Redundancy redundancy = this.madiPortDriver.Redundancy;
            if (!redundancy.IsEnabled)
            {
                return;
            }

            // this port has redundancy without lock

            string message = $"{redundancy.Rank} {this.madiPortDriver.UserFriendlyName} has lost lock";
            trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, message);
            StatusBar.SendMessage(new WarningMsgEventArgs(message));
        }
    }
}
