using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Registry of the program's work queues, for diagnostics: each queue registers itself while it
    /// runs, and Diagnostics' ListQueues lists their depths.
    /// </summary>
    public static class QueueManager
    {
        /// <summary>
        /// What a registered queue reports about itself.
        /// </summary>
        public interface IQueue
        {
            /// <summary>Name of the thread that works through the queue.</summary>
            string ThreadName { get; }

            /// <summary>Items waiting now.</summary>
            int CurrentDepth { get; }

            /// <summary>Most items that have waited at one time.</summary>
            int DeepestDepth { get; }

            /// <summary>Most items the queue takes, or null when it is unbounded.</summary>
            int? MaxDepth { get; }

            /// <summary>True until the queue is disposed.</summary>
            bool Running { get; }
        }

        /// <summary>
        /// A registered queue and the index it was registered under.
        /// </summary>
        public class QueueInfo
        {
            public QueueInfo(int queueIndex, IQueue queue)
            {
                QueueIndex = queueIndex;
                Queue = queue;
            }

            public int QueueIndex { get; }

            public IQueue Queue { get; }
        }

        private static readonly object sync = new object();
        private static readonly List<QueueInfo> queues = new List<QueueInfo>();
        private static int nextIndex;

        /// <summary>
        /// Registers a queue under the next index.
        /// </summary>
        public static void Add(IQueue queue)
        {
            lock (sync)
            {
                queues.Add(new QueueInfo(nextIndex++, queue));
            }
        }

        /// <summary>
        /// Removes a queue; one that is not registered is ignored.
        /// </summary>
        public static void Remove(IQueue queue)
        {
            lock (sync)
            {
                queues.RemoveAll(info => info.Queue == queue);
            }
        }

        /// <summary>
        /// The registered queues in the order they were registered (a copy).
        /// </summary>
        public static List<QueueInfo> GetQueues()
        {
            lock (sync)
            {
                return new List<QueueInfo>(queues);
            }
        }
    }
}
