namespace PRIRORA.IODevice
{
    using PRIRORA.NetworkTypes.IODevice;
    using System;

    public class DomainLoader : EventArgs
    {
        private Redundancy redundancy;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:IODevice.DomainLoader"/> class.
        /// </summary>
        /// <param name="redundancy">The redundancy.</param>
        public DomainLoader(Redundancy redundancy)
        {
            // Assigned once here; the setter is private, so it cannot change afterwards.
            this.Redundancy = redundancy;
        }

        public Redundancy Redundancy { get { return this.redundancy; } private set { this.redundancy = value; } }
    }
}
