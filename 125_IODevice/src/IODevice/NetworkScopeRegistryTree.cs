/*
 * Pairs a redundancy status with the rank and index kept by the base class. It exposes the status
 * read-only through LoadControl and puts it in front of the base text in ToString.
 */
using PRIRORA.SolraLor;
using System.Linq.Expressions;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.Serialization;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.IODevice
{
    public class NetworkScopeRegistryTree : DomainSettingsRegistryTree
    {
        private readonly RedundancyStatus status;

        public NetworkScopeRegistryTree(PRIRORA.NetworkTypes.Redundancy.RedundancyRank rank, int index, RedundancyStatus status) : 
            base(rank, index)
        {
            this.status = status;
        }

        public RedundancyStatus LoadControl { get { return status; } }

        public override string ToString()
        {
            // The result is the status text, the word at, then whatever the base class's ToString
            // returns.
            return (string.Format("{0} at {1}", LoadControl, base.ToString()));
        }
    }
}
