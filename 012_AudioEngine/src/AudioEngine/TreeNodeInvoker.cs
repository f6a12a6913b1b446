namespace AudioEngine
{
    using PRIRORA.NetworkTypes.Redundancy;

    /// <summary>
    /// Interface for data that must be provided for an implementation of the Upscaler inner group function for the BP4590-UP.
    /// </summary>
    public interface TreeNodeInvoker
    {
        #region Properties
        /// <summary>
        /// Gets name of source device for network messages destined to be received by this module.
        /// </summary>
        string DisplayName
        {
            // Emulator uses this name as the label on version reports.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether or not the peer DSP uses redundant pairs of Analog and Dante RENSAVIA I/O devices.
        /// </summary>
        RedundancyRank DspRedundancyRank
        {
            // Emulator puts this value in front of its function name, so each rank gets its own
            // name.
            get;
        }
        #endregion Properties
    }
}
