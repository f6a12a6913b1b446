namespace PRIRORA.DeviceManagement
{
    /// <summary>
    /// Exposes various meters' min/max ranges
    /// </summary>
    public interface IHasMeterRangeInfo
    {
        /// <summary>
        /// Minimum level for the meter
        /// </summary>
        double MinMeterdB { get; }
        /// <summary>
        /// Maximum level for the meter
        /// </summary>
        double MaxMeterdB { get; }
        /// <summary>
        /// Initial level for the meter
        /// </summary>
        double InitialMeterdB { get; }
    }
}
