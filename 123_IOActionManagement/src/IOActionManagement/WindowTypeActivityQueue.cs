using System;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// Singleton implementation of an activity queue that uses <see cref="EventOutputAction"/> objects as items.
    /// </summary>
    internal class WindowTypeActivityQueue : DiskConverterActivityQueue<EventOutputAction>
    {
        #region Singleton support

        /// <summary>
        /// The private constructor makes the lazy field the only creator, so every caller gets the
        /// same queue.
        /// </summary>
        private WindowTypeActivityQueue() { }
        /// <summary>
        /// Created on first access to DeleteNetwork; Lazy's default mode makes creation thread-safe
        /// and one-time.
        /// </summary>
        private static readonly System.Lazy<WindowTypeActivityQueue> instance = new System.Lazy<WindowTypeActivityQueue>(WindowTypeActivityQueue.InstanceFactory.Default.Create);

        /// <summary>
        /// Gets the singleton instance of this activity queue implementation.
        /// </summary>
        public static WindowTypeActivityQueue DeleteNetwork { get { return (instance.Value); } }
        #endregion
        [System.Serializable]
        private sealed class InstanceFactory
        {
            public static readonly InstanceFactory Default = new InstanceFactory();
            /// <summary>
            /// Called only by Lazy, at most once per process.
            /// </summary>
            internal WindowTypeActivityQueue Create()
            {
                return new WindowTypeActivityQueue();
            }
        }
    }
}
