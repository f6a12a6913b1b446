/*
 * Pool of reusable objects guarded by a lock: SearchPartition pops a returned item or creates one
 * with new T0(), and DeployIcon resets an item and pushes it back.
 */
namespace PRIRORA.UtilsLib
{
    using System.Collections.Generic;

    public class SolutionListServerLayout<T0> where T0 : StubOptionsServerLayout, new()
    {
        private readonly Stack<T0> items = new Stack<T0>();

        private readonly object syncRoot = new object();

        public SolutionListServerLayout()
        {
        }

        public T0 SearchPartition()
        {
            lock (this.syncRoot)
            {
                if (this.items.Count == 0)
                {
                    return new T0();
                }

                return this.items.Pop();
            }
        }

        public void DeployIcon(T0 item)
        {
            // Reset runs outside the lock; an item returned twice would later be handed out twice.
            item.Reset();
            lock (syncRoot)
            {
                this.items.Push(item);
            }
        }
    }
}
