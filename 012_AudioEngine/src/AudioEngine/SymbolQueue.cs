namespace AudioEngine
{
    /// <summary>
    /// The setter alone toggles availability; there is no getter to read the state back.
    /// </summary>
    internal interface SymbolQueue
    {
        /// <summary>
        /// Sets whether the service is available ie. whether to enable the update functionality.
        /// </summary>
        bool OpenDrive { set; }
    }
}
