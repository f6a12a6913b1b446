namespace AudioServer
{
    /// <summary>
    /// The monitor section's format categories: the main and alternative outputs, the PFL feed and
    /// the calibration feed (the keys of the monitor section's formats table).
    /// </summary>
    public enum MonitorSectionFormatCategory
    {
        Main,
        Alt,
        Pfl,
        Calibrate
    }
}
