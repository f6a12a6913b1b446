namespace AudioEngine
{
    /// <summary>
    /// This class defines the command number and the 3 input data parameters to be received
    /// by the dspDataManager.processDataReceived function. The class defines the input received
    /// from the dspDataManager.DataReceivedEvent.
    /// </summary>
    public enum StreamSite
    {
        /// <summary>
        /// Command Number.
        /// </summary>
        urlList,

        /// <summary>
        /// Input Data 1.
        /// </summary>
        cancelInitialized,

        /// <summary>
        /// Input Data 2.
        /// </summary>
        parentVersion
    }
}
