/*
 * Event arguments holding AssignerRegularity values copied into an array when constructed.
 * TestStream hands out a fresh clone on each read, so callers that replace elements cannot alter
 * the stored array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
namespace RehearseMode
{
    public class SelectionManagerRegistryTree : EventArgs
    {
        private readonly AssignerRegularity[] regularities;

        public AssignerRegularity[] TestStream
        {
            get
            {
                return (AssignerRegularity[])regularities.Clone();
            }
        }

        public SelectionManagerRegistryTree(IEnumerable<AssignerRegularity> regularities)
        {
            this.regularities = regularities.ToArray();
        }
    }
}
