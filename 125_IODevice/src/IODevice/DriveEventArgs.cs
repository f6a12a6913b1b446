namespace PRIRORA.IODevice
{
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Defines the configuration for slaving another <see cref="DiskLoader"/> slave device.
    /// </summary>
    public interface DriveEventArgs : EmulatorQueue 
    {
        /// <summary>
        /// Gets logical slaveEvents queued by the information sources
        /// </summary>
        ServerEditor[] OpenConfig { get; }

        /// <summary>
        /// Try to get access for sampling rate configuration of the journey.
        /// </summary>
        /// <param name="samplingRate">The sampling rate.</param>
        /// <param name="samplingRates">Available sampling rates.</param>
        /// <returns><c>True</c> if the device driver has a constant clock source; otherwise <c>False</c>.</returns>
        bool RegisterNode(ushort samplingRate, out ushort samplingRates);

        /// <summary>
        /// Try to get access for sampling rates configuration of the journey.
        /// </summary>
        /// <param name="samplingRate">Target sampling rate.</param>
        /// <param name="samplingRates">Available sampling rates.</param>
        /// <returns><c>True</c> if the device driver has a constant clock source; otherwise <c>False</c>.</returns>
        bool CheckSolution(ushort samplingRate, ushort samplingRates);
    }
}
