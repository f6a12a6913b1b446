/*
 * Hands out numbers from 1 upward: each read of SortClient returns the current value and advances
 * it under a lock, so concurrent readers get distinct numbers.
 */
namespace PRIRORA.UtilsLib
{
    internal sealed class MemoryEventArgs
    {
        private readonly object sequenceNumberLock = new object();
        private uint sequenceNumber = 1;

        public MemoryEventArgs() { }

        public uint SortClient
        {
            get
            {
                lock (sequenceNumberLock)
                {
                    return sequenceNumber++;
                }
            }
        }
    }
}
