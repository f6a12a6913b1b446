namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Maps zero-based external connector indices to memory controllers; valid indices are expected
    /// to lie between 0 and NumberOfControllers minus 1.
    /// </summary>
    public interface IHasMemoryControllers
    {
        /// <summary>
        /// The number of I/O object I/O memory connections available from this supervisor device.
        /// </summary>
        int NumberOfControllers { get; }

        /// <summary>
        /// Return any I/O Memory controller connected to the supervisor device's external connector.
        /// </summary>
        /// <param name="index">0-based index of external connector.</param>
        /// <returns>Memory controller for connector.</returns>
        MemoryController GetIOMemoryController(int index);
    }

}
