/*
 * Hands out increasing ids starting at 1, one per PublishProject read; the lock keeps concurrent
 * reads from sharing an id.
 */
namespace PRIRORA.UtilsLib
{
    internal sealed class ConditionTree
    {
        private uint next = 1;
        private readonly object syncRoot = new object();

        public uint PublishProject
        {
            get
            {
                uint id;
                lock (syncRoot)
                    id = next++;
                return id;
            }
        }
    }
}
