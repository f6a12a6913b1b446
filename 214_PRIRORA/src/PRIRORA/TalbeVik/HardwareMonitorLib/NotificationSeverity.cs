namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    /// <summary>
    /// Notifications severity level
    /// </summary>
    public enum NotificationSeverity
    {
        /// <summary>
        /// Normal notification
        /// </summary>
        Normal,

        /// <summary>
        /// Notification about unusual device behaviour
        /// </summary>
        Warning,

        /// <summary>
        /// Notification about refusing the work
        /// </summary>
        Error
    }
}
