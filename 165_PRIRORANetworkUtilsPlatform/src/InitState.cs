namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Enumeration to store the init state of the core managers or utils classes in the implementing
    /// library or application.
    /// </summary>
    public enum InitState
    {
        /// <summary>
        /// Nothing yet
        /// </summary>
        HardwareNotDetected = 0,

        /// <summary>
        /// The hardware has started its detection process.
        /// </summary>
        DetectedAndInitialising = 1,

        /// <summary>
        /// Everything is initialised.
        /// </summary>
        InitialisedOk = 2,
        
        /// <summary>
        /// Something failed
        /// </summary>
        InitialisationFailed = 3
    }
}
