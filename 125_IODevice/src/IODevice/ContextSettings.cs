namespace PRIRORA.IODevice
{
    /// <summary>
    /// Defines the content of the property value flags.
    /// </summary>
    public enum ContextSettings
    {
        /// <summary>
        /// 8 bit resolution
        /// </summary>
        BitDepth8 = 0, 

        /// <summary>
        /// 16 bit resolution
        /// </summary>
        BitDepth16 = 1
    }
}
