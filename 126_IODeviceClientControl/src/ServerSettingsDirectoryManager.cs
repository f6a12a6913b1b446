namespace IODevice.ClientControl
{
    /// <summary>
    /// Base for server settings directory managers; accepts every classification.
    /// </summary>
    internal abstract class ServerSettingsDirectoryManager : PRIRORA.IODevice.ClientControl.ClassificationsHandler
    {
        protected ServerSettingsDirectoryManager() { }

        /// <summary>
        /// Every classification is accepted whatever its index; the index is never consulted.
        /// </summary>
        public override bool HandleClassificationAtIndex(PRIRORA.NetworkTypes.IODevice.Classification classification, int index) => true;
    }
}
