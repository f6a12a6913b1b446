/*
 * Event arguments carrying an address array; ClearServer returns a new shallow copy on each read,
 * so changing the returned array leaves the stored one intact.
 */
namespace RehearseMode
{
    using System;
    using PRIRORA.SolraLor;

    internal sealed class FunctionProviderGroupAttribute: EventArgs
    {
        private readonly Address[] addresses;

        public FunctionProviderGroupAttribute(Address[] addresses)
        {
            this.addresses = addresses;
        }

        public Address[] ClearServer
        {
            get
            {
                return (Address[])addresses.Clone();
            }
        }
    }
}
