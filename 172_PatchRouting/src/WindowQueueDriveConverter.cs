/*
 * Holds one read-only pair of source and destination Address values; the constructor asserts that
 * the two are not both the default Address.
 */
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PatchRouting
    {
    class WindowQueueDriveConverter
        {
        private readonly Address sourceAddress;
        private readonly Address destAddress;

        /// <summary>
        /// Either argument may be omitted and then takes the default Address.
        /// </summary>
        public WindowQueueDriveConverter(Address sourceAddress = new Address(), Address destAddress = new Address())
            {
            PriroraAssert.Assert(sourceAddress != new Address() || destAddress != new Address());

            this.sourceAddress = sourceAddress;
            this.destAddress = destAddress;
            }

        public Address SourceAddress
            {
            get { return sourceAddress; }
            }

        public Address DestAddress
            {
            get { return destAddress; }
            }
        }
    }
