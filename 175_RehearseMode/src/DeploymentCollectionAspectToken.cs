/*
 * Event arguments carrying an array of addresses; AttachFile returns a fresh shallow copy on each
 * call, so callers cannot change the stored array.
 */
namespace RehearseMode
{
    using System;

    using PRIRORA.SolraLor;

    internal sealed class DeploymentCollectionAspectToken : EventArgs
    {
        private readonly Address[] addresses;

        public DeploymentCollectionAspectToken(Address[] addresses)
        {
            this.addresses = addresses;
        }

        public Address[] AttachFile
        {
            get { return (Address[])this.addresses.Clone(); }
        }
    }
}
