/*
 * Event data carrying a batch of addresses; each read of AddCommand returns a fresh shallow copy,
 * so callers cannot change the stored array.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    internal sealed class ClientStackDriveConverter : EventArgs
    {
        private readonly Address[] addresses;
        public ClientStackDriveConverter(Address[] addresses)
        {
            PriroraAssert.Assert(
                addresses != null,
                "addresses collection is null.");
            this.addresses = addresses;
        }

        public Address[] AddCommand
        {
            get
            {
                return (Address[])addresses.Clone();
            }
        }
    }
}
