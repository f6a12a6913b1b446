/*
 * Event arguments carrying one AssignerRegularity, fixed at construction and read back through
 * TestStream; StoreFactoryRegistryTree receives it when a regularity's displayed regulars change.
 */
using System;
using PRIRORA.NetworkTypes;
namespace RehearseMode
{
    public class OutlineResolverRegistryTree : EventArgs
    {
        private readonly AssignerRegularity regularity;

        public AssignerRegularity TestStream
        {
            get
            {
                return regularity;
            }
        }

        public OutlineResolverRegistryTree(AssignerRegularity regularity) =>
            this.regularity = regularity;
    }
}
