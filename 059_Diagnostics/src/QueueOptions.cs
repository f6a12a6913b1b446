/*
 * Counts how many times each string key is seen, in the shared dictionary wrapperList, with every
 * access under a lock on that dictionary. Instances come from a static pool through
 * SelectPartition and go back to it through Free.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal class QueueOptions:QueueSet<Dictionary<string, uint>,KeyValuePair<string,uint>>
    {
        private static readonly AspectEventArgs<QueueOptions> pool = new AspectEventArgs<QueueOptions>(true);

        public static QueueOptions SelectPartition()
        {
            return pool.CheckPartition();
        }

        public string[] CheckPartition
        {
            get
            {
                // Copies the keys under the lock, so callers get an array that later updates do
                // not change.
                lock (wrapperList) return wrapperList.Keys.Distinct().ToArray();
            }
        }

        public void DeployAddin(string key)
        {
            lock (wrapperList)
            {
                uint count;
                if (wrapperList.TryGetValue(key, out count))
                {
                    // In the default unchecked context a count at uint.MaxValue wraps to 0.
                    wrapperList[key] = ++count;
                    return;
                }
                // A key's first sighting starts at 1.
                wrapperList[key] = 1;
            }
        }

        public uint CloneOptions(string key)
        {
            lock (wrapperList)
            {
                uint count;
                // Keys never seen report 0.
                return (uint)(wrapperList.TryGetValue(key, out count) ? count : 0);
            }
        }

        public override void Free()
        {
            pool.DeployAddin(this);
        }
    }
}
