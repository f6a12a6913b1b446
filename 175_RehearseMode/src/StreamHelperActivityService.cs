/*
 * Event arguments that hold an address array given at construction; ClonePane returns a new
 * shallow copy on each read, so callers cannot replace entries in the stored array.
 */
namespace RehearseMode
{
    using System;

    using PRIRORA.SolraLor;

    internal sealed class StreamHelperActivityService : EventArgs
    {
        private readonly Address[] paths;

        public StreamHelperActivityService(Address[] paths)
        {
            this.paths = paths;
        }

        public Address[] ClonePane
        {
            get
            {
                return (Address[])this.paths.Clone();
            }
        }
    }
}
