/*
 * Holds one immutable pair of source and destination addresses that describes a single route. The
 * constructor asserts that at least one of them is not the default Address.
 */
namespace RecallableRouting
{
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    internal class ActivatorScopeDatabaseEditor
    {
        private readonly Address sourceAddress;
        private readonly Address destAddress;

        /// <summary>
        /// Both parameters are optional, so a caller may give only one end, but not neither.
        /// </summary>
        public ActivatorScopeDatabaseEditor(Address sourceAddress = default(Address), Address destAddress = default(Address))
        {
            PriroraAssert.Assert(sourceAddress != default(Address) || destAddress != default(Address));
            this.sourceAddress = sourceAddress;
            this.destAddress = destAddress;
        }

        public Address SourceAddress
        {
            get
                { return sourceAddress; }
        }

        public Address DestAddress
        {
            get
                { return destAddress; }
        }
    }
}
