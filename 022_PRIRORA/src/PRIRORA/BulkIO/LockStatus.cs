/*
 * Keeps one lock flag per connector, with the connector count fixed at construction and every flag
 * starting false. Subclasses feed hardware reports through ProcessStatusReportedByHardware, which
 * stores the flag and forwards it to the single current listener. SetListener swaps that listener
 * and replays every stored flag to it.
 */
using System;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Lock status management object
    /// </summary>
    public class LockStatus
    {
        #region Construction
        public LockStatus(int numStatuses)
        {
            statuses = new bool[numStatuses];
        }
        #endregion Construction

        #region Listener management
        public interface IListener
        {
            void LockStatusHandler(int connector, bool status);
        }

        /// <summary>
        /// Register a non-owning listener for lock status updates
        /// Synchronization policy: external mutual exclusion if accessed
        /// from multiple threads
        /// </summary>
        /// <param name="listener"> The listener to register </param>
        public void SetListener(IListener listener)
        {
            lock (syncRoot)
            {
                // Replaces any earlier listener, and passing null stops notifications.
                currentListener = listener;
                // The replay lets a listener set late still see the flags reported before it was
                // set, from index 0 upward.
                if (currentListener != null)
                    for (int i = 0; i < statuses.Length; i++)
                        currentListener.LockStatusHandler(i, statuses[i]);
            }
        }
        #endregion Listener management

        #region Hardware interaction
        protected void ProcessStatusReportedByHardware(int index, bool status)
        {
            if (index < 0 || index >= statuses.Length)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            // Stored before taking syncRoot, so the flag is kept even when no listener is set.
            statuses[index] = status;

            lock (syncRoot)
            {
                // The handler runs while syncRoot is held, so it never overlaps SetListener's
                // replay.
                if (currentListener != null)
                    currentListener.LockStatusHandler(index, statuses[index]);
            }
        }
        #endregion Hardware interaction

        #region Fields
        private IListener currentListener;
        private readonly bool[] statuses;
        private readonly object syncRoot = new object();
        #endregion Fields
    }
}
