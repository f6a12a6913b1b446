namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface for device drivers that label that IO names, which may include trims.
    /// </summary>
    public interface ILabelsDeviceIO
    {
        /// <summary>
        /// Get the title of the I/O at the given index
        /// </summary>
        /// <param name="ioIndex">I/O index</param>
        /// <returns>I/O name</returns>
        string GetTitle( int ioIndex );
    }
}
