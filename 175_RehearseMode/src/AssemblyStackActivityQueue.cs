namespace RehearseMode
{
    using System;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Contains data about a routing engine update operation.
    /// </summary>
    internal sealed class AssemblyStackActivityQueue : EventArgs
    {
        /// <summary>
        /// The addresses associated with the update. Not null.
        /// </summary>
        private readonly Address[] addresses;

        /// <summary>
        /// Initializes a new instance of AssemblyStackActivityQueue.
        /// </summary>
        /// <param name="addresses">
        /// The data format addresses in the batch.
        /// Not null.
        /// </param>
        public AssemblyStackActivityQueue(Address[] addresses)
        {
            // The array is stored as given, not copied, so later changes by the caller show
            // through FindStore.
            PriroraAssert.Assert(addresses != null, "addresses collection is null.");
            this.addresses = addresses;
        }

        /// <summary>
        /// Gets a copy of the collection.
        /// </summary>
        public Address[] FindStore => (Address[])addresses.Clone();
    }
}
