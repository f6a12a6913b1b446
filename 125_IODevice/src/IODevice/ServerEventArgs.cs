namespace PRIRORA.IODevice
{
    using System;
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// Generic Event Arguments.
    /// </summary>
    public class ServerEventArgs : EventArgs
    {
        private Redundancy redundancy;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerEventArgs" /> class.
        /// </summary>
        /// <param name="args">
        /// The <see cref="Redundancy" />'s arguments.
        /// </param>
        public ServerEventArgs(Redundancy args)
        {
            // Assigned only here, so the value never changes after construction.
            this.Redundancy = args;
        }

        /// <summary>
        /// Gets the redundancy arguments.
        /// </summary>
        public Redundancy Redundancy
        {
            get
            {
                return this.redundancy;
            }

            private set
            {
                this.redundancy = value;
            }
        }
    }
}
