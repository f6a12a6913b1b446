namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Used for signalling between various components of the software, this 
    /// class captures the registration data.
    /// </summary>
    public class DiskStream : System.EventArgs
    {
        /// <summary>
        /// Used for signalling between various components of the software, this 
        /// class captures the registration data.
        /// </summary>
        public DiskStream()
        {
        }

        /// <summary>
        /// Registration data
        /// </summary>
        public RemoteClientSlots.LineLoader Data { get; set; }
    }
}
