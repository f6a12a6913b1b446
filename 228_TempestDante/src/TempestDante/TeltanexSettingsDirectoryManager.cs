using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// A centralised directory manager which can be set to block certain objects from
    /// providing identical messages at a rate higher than the specified delay.
    /// </summary>
    /// <typeparam name="T">The type of object which may request to start providing messages.</typeparam>
    internal sealed class TeltanexSettingsDirectoryManager<T>
    {
        private int delayMilliseconds;
        private readonly Dictionary<T, int> delayStartTimes = new Dictionary<T, int>();

        /// <summary>
        /// Instantiates a new directory manager.
        /// </summary>
        public TeltanexSettingsDirectoryManager()
        {
        }

        /// <summary>
        /// Gets or sets the minimum possible amount of time between consecutive sending of identical messages.
        /// </summary>
        /// <value>
        /// The delay duration.
        /// </value>
        public TimeSpan ConnectToolbox
        {
            get { return TimeSpan.FromMilliseconds(delayMilliseconds); }
            // Fractional milliseconds are truncated, and a span over int.MaxValue milliseconds
            // does not fit in the int field.
            set { delayMilliseconds = (int)value.TotalMilliseconds; }
        }

        /// <summary>
        /// Gets an array of objects whose delay timers have expired.
        /// </summary>
        /// <value>
        /// The expired delays.
        /// </value>
        public T[] SortStore
        {
            get
            {
                int currentTime = Environment.TickCount;
                T[] expired;
                // The dictionary itself is the lock shared by every member, so scanning and
                // removing happen as one step with respect to additions.
                lock (delayStartTimes)
                {
                    // Elapsed time is a difference of TickCount values, so it stays correct across
                    // the 32-bit wraparound as long as an entry is younger than about 24.8 days.
                    expired = delayStartTimes.Where(record => currentTime - record.Value > delayMilliseconds).Select(pair => pair.Key).ToArray();
                    // Reading this property removes what it returns, so two calls in a row never
                    // return the same item twice.
                    foreach (T item in expired)
                    {
                        delayStartTimes.Remove(item);
                    }
                }
                return expired;
            }
        }

        /// <summary>
        /// Adds the specified object to the directory and starts a new delay timer for it.
        /// </summary>
        /// <param name="item">The object for which to start a new timer.</param>
        /// <returns>A boolean value indicating whether the object was added successfully.</returns>
        public bool DisconnectEditor(T item)
        {
            lock (delayStartTimes)
            {
                // A pending timer is never restarted; the caller gets false and the original start
                // time stays in place.
                if (delayStartTimes.ContainsKey(item))
                {
                    return false;
                }
                delayStartTimes[item] = Environment.TickCount;
                return true;
            }
        }

        /// <summary>
        /// Removes the specified object from the directory and cancels its delay timer.
        /// </summary>
        /// <param name="item">The object for which to cancel its delay.</param>
        /// <returns>A boolean value indicating whether the object was removed successfully.</returns>
        public bool BatchBuildServer(T item)
        {
            lock (delayStartTimes)
            {
                // Returns false when the item has no running timer.
                return delayStartTimes.Remove(item);
            }
        }
    }
}
