using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// Singleton implementation of a <see cref="ActivityQueue{TInputAction}"/> that uses <see cref="EventInputAction"/> objects as items.
    /// </summary>
    internal sealed class TeltanexDictionaryActivityQueue : FileListActivityQueue<EventInputAction>
    {
        #region Singleton support

        /// <summary>
        /// The private constructor leaves the lazy field as the only way to build an instance, so
        /// the whole process shares one queue.
        /// </summary>
        private TeltanexDictionaryActivityQueue() { }
        /// <summary>
        /// Lazy with the default mode creates the queue on first access, once, even when several
        /// threads ask at the same time.
        /// </summary>
        private static readonly System.Lazy<TeltanexDictionaryActivityQueue> instance = new System.Lazy<TeltanexDictionaryActivityQueue>(TeltanexDictionaryActivityQueue.InstanceFactory.Default.Create);

        /// <summary>
        /// Gets the singleton instance of this <see cref="ActivityQueue{TInputAction}"/> implementation.
        /// </summary>
        public static TeltanexDictionaryActivityQueue DeleteNetwork { get { return (instance.Value); } }
        #endregion
        /// <summary>
        /// The factory holds no state; its Create method is passed to Lazy as the creation
        /// delegate.
        /// </summary>
        [System.Serializable]
        private sealed class InstanceFactory
        {
            public static readonly InstanceFactory Default = new InstanceFactory();
            internal TeltanexDictionaryActivityQueue Create()
            {
                return new TeltanexDictionaryActivityQueue();
            }
        }
    }
}
