namespace PRIRORA.MeterDataManager
{
    /// <summary>
    /// Indicates how to handle the meter specific updates for a specific channel index.
    /// </summary>
    public enum ForwardedMeterSource
    {
        DspPrimary,
        DspSecondary,
        DawControl,
        MeterDataManager
    }
}
