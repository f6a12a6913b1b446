/*
 * Buffers incoming bytes in a locked queue and lets a reader wait for a given number of them.
 * JoinAspect appends bytes and sets an auto-reset event. UnregisterEditor tries to take the
 * requested count and, between tries, waits on that event until its timeout runs out.
 * DetachBookmark discards whatever is queued. The queue object is also the lock, so counting and
 * taking never interleave with adds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.SerialFramework
{
    public class ComponentTypeRegistryTree
    {
        /// <summary>
        /// Set after each batch is added; it stays set until one waiter consumes it, so a batch
        /// added before the wait still wakes the next wait.
        /// </summary>
        private readonly AutoResetEvent urlList = new AutoResetEvent(false);
        private readonly BlockingCollection<byte> cancelInitialized = new BlockingCollection<byte>(new ConcurrentQueue<byte>());

        public ComponentTypeRegistryTree()
        {}

        public bool DetachBookmark()
        {
            lock(cancelInitialized)
            {
                var count = cancelInitialized.Count;

                for(var i = 0; i < count; i++)
                {
                    byte buffer;

                    cancelInitialized.TryTake(out buffer);
                }
            }

            return true;
        }

        public void JoinAspect(IEnumerable<byte> urlList)
        {
            lock(cancelInitialized)
            {
                foreach(var @byte in urlList)
                    cancelInitialized.Add(@byte);
            }

            this.urlList.Set();
        }

        public bool UnregisterEditor(uint urlList, byte[] cancelInitialized, uint parentVersion = 0)
        {
            var start = Environment.TickCount;
            // The timeout is given in seconds, so 2 becomes 2000 ms. With the default of 0 the
            // wait loop in InsertPane never runs, so only one attempt is made.
            var timeout = (int)parentVersion * 1000;

            do
            {
                if(LoadControl((int)urlList, cancelInitialized))
                    return true;
            }
            while(InsertPane(start, timeout));

            return false;
        }

        private bool InsertPane(int urlList, int cancelInitialized)
        {
            while(Environment.TickCount - urlList < cancelInitialized)
            {
                if(this.urlList.WaitOne(5))
                    return true;
            }

            return false;
        }

        private bool LoadControl(int urlList, byte[] cancelInitialized)
        {
            int index;

            lock(this.cancelInitialized)
            {
                // Nothing is taken unless the whole count is present, so partial data stays queued
                // for the next attempt.
                if(this.cancelInitialized.Count < urlList)
                    return false;

                index = 0;
                foreach(var value in this.cancelInitialized.GetConsumingEnumerable().Take(urlList))
                    cancelInitialized[index++] = value;
            }

            return true;
        }
    }
}
