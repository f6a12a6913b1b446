using System;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO
{
    /// <summary>An <see cref="System.EventArgs"/> type containing a <see cref="PortLock"/> value</summary>
    public class SignalLockEventArgs : System.EventArgs
    {
        private PortLock status;

        /// <summary>
        /// Initializes a new instance of the SignalLockEventArgs class
        /// </summary>
        /// <param name="status">The lock status value</param>
        public SignalLockEventArgs(PortLock status)
        {
            // The setter is private, so the status cannot change after construction.
            this.Status = status;
        }

        /// <summary>Gets or sets the lock status value</summary>
        public PortLock Status
        {
            get { return this.status; }

            private set { this.status = value; }
        }
    }
}
