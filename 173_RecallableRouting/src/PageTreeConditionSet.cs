/*
 * Holds one immutable pair of source and destination addresses used as a route specification; both
 * are fixed at construction and exposed read-only.
 */
namespace RecallableRouting
{
    using PRIRORA.UtilsLib;
    using PRIRORA.SolraLor;

    internal class PageTreeConditionSet
    {
        #region Fields

        /// <summary>
        /// The source address.
        /// </summary>
        private readonly Address sourceAddress;

        /// <summary>
        /// The destination address.
        /// </summary>
        private readonly Address destAddress;

        #endregion

        public PageTreeConditionSet(Address sourceAddress = default, Address destAddress = default)
        {
            // Either address may be left at its default, but not both: a pair with neither address
            // set fails this assertion.
            PriroraAssert.Assert(sourceAddress != default(Address) || destAddress != default(Address));


            this.sourceAddress = sourceAddress;
            this.destAddress = destAddress;
        }

        #region Public Properties

        public Address SourceAddress => sourceAddress;

        public Address DestAddress => destAddress;

        #endregion
    }
}
