namespace LiveAudioServer
{
    /// <summary>
    /// This interface provides a migration manager with the facility to modify a port functions
    /// configuration.
    /// </summary>
    internal interface PathServiceDriveConverter
    {
        /// <summary>
        /// Generates a port functions configuration from the specified group functions object,
        /// and modifies the specified port functions object using that configuration.
        /// </summary>
        void CopyCondition(MenuDriveConverter groupFunctions, AspectOptionsDriveConverter portFunctions);
    }
}
