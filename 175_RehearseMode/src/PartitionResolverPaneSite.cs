/*
 * Pairs a regularity with a position, printed as "Regularity.Regular", for example
 * "FunctionHost.2".
 */
namespace RehearseMode
{
    using PRIRORA.NetworkTypes;

    public struct PartitionResolverPaneSite
    {
        public AssignerRegularity Regularity { get; set; }

        public int Regular { get; set; }

        public override string ToString()
        {
            return $"{Regularity}.{Regular}";
        }
    }
}
