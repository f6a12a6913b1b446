namespace RehearseMode
{
    using System;
    using PRIRORA.SolraLor;

    /// <summary>
    /// Event args for pin record changes.
    /// </summary>
    internal sealed class StubTypePaneSite : EventArgs
    {
        private readonly Address[] addresses;

        public StubTypePaneSite(Address[] addresses)
        {
            this.addresses = addresses;
        }

        /// <summary>
        /// The subset of pins that have changed.
        /// </summary>
        public Address[] RebuildNode
        {
            get
            {
                // Returns a copy each time, so callers cannot change the stored array; the Address
                // elements themselves are not cloned.
                return (Address[])addresses.Clone();
            }
        }
    }
}
