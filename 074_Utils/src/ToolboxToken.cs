/*
 * Thread-safe counter: each read of SelectPartition returns the next number, starting at 1, with
 * the increment done under a lock.
 */
namespace PRIRORA.UtilsLib
{
    internal sealed class ToolboxToken
    {
        private uint next = 1;
        private readonly object syncRoot = new object();

        public uint SelectPartition
        {
            get
            {
                uint ret;
                lock (syncRoot)
                {
                    ret = next++;
                }
                return ret;
            }
        }
    }
}
