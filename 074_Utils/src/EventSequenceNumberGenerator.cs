using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     A small type that yields sequence numbers in sequential order.
    /// </summary>
    internal sealed class EventSequenceNumberGenerator
    {
        /// <summary>
        ///     Conventional indexing.
        /// </summary>
        private uint sequenceNumber = 1u;

        /// <summary>
        ///     An object we can lock on to make this type thread safe.
        /// </summary>
        private readonly Object syncRoot = new object();

        /// <summary>
        ///     Discrete monotonically increasing number that describes sequence event identifier.
        /// </summary>
        public uint Next
        {
            get
            {
                // The lock makes the read and the increment one step, so two threads never receive
                // the same number.
                lock (syncRoot)
                {
                    // Postfix increment returns the current value first, so the first call yields
                    // 1, then 2. Past uint.MaxValue the unchecked increment wraps to 0.
                    return this.sequenceNumber++;
                }
            }
        }
    }
}
