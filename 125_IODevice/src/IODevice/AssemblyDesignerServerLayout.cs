namespace PRIRORA.IODevice {


    /// <summary>
    /// A server I/O status
    /// </summary>
    public enum AssemblyDesignerServerLayout {
        /// <summary>
        /// Server is standing by to serve
        /// </summary>
        nextPropStore = default,

        /// <summary>
        /// Server connection attempt failed
        /// </summary>
        syncObjectCache = 1,

        /// <summary>
        /// Server is running and ready to serve
        /// </summary>
        activeManager,

        /// <summary>
        /// Server is able to accept a client connection
        /// </summary>
        wrapperDisposed,

        /// <summary>
        /// An unexpected error is occurred
        /// </summary>
        firstName
    }
}
