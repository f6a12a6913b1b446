namespace AudioEngine
{
    /// <summary>
    /// This interface must be implemented in order to use XpoNetwork.
    /// </summary>
    public interface ConfigManager
    {
        #region Properties
        /// <summary>
        /// Gets or sets the monitor report delay in seconds.
        /// </summary>
        double UpdateNode
        {
            // This property is write-only for implementers. The value is in seconds, passed as a
            // double.
            set;
        }
        #endregion Properties
    }
}
