namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Defines accessors that return the current <i>planned</i> configuration of features that affect the overall
    /// state of the environment in which application components reside. 
    /// </summary>
    public interface ISpecifiesEnvironmentConfiguration
    {
        /// <summary>
        /// Planned settings rather than current state, so they can differ from what is running
        /// right now.
        /// </summary>
        bool MeteringIsEnabled { get; }
        bool HeavyweightController { get; }
        bool BrowseForSdps { get; }
    }
}
