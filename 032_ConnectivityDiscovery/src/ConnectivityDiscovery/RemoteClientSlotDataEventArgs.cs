namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Used for signalling between various components of the software, this 
    /// class captures the registration data.
    /// </summary>
    public class RemoteClientSlotDataEventArgs : System.EventArgs
    {
        /// <summary>
        /// Used for signalling between various components of the software, this 
        /// class captures the registration data.
        /// </summary>
        public RemoteClientSlotDataEventArgs()
        {
        }

        /// <summary>
        /// Registration data
        /// </summary>
        public RemoteClientSlots.Registration Data { get; set; }
    }
}
