namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    /// <summary>
    /// Operation to be eformed on elements within a whole frame.
    /// </summary>
    public enum FrameOperation
    {
        /// <summary>
        /// Minimum
        /// </summary>
        Min,

        /// <summary>
        /// Maximum.
        /// </summary>
        Max,

        /// <summary>
        /// Average.
        /// </summary>
        Mean
    }
}
