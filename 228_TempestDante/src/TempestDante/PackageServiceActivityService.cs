namespace PRIRORA.TempestDante
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Tracks when each item started being timed; items are compared by the dictionary's default
    /// equality for T0.
    /// </summary>
    internal sealed class PackageServiceActivityService<T0>
    {
        /// <summary>
        /// How many milliseconds an item may be held before it times out
        /// </summary>
        private int timeoutMilliseconds;

        /// <summary>
        /// Tick count at which each item started being timed
        /// </summary>
        private readonly Dictionary<T0, Int32> startTicks = new Dictionary<T0, Int32>();

        public TimeSpan LoadActivity
        {
            get { return TimeSpan.FromMilliseconds(value: timeoutMilliseconds); }
            // Fractional milliseconds are truncated, e.g. 1.9 ms becomes 1 ms; spans over
            // int.MaxValue milliseconds overflow the cast.
            set { timeoutMilliseconds = (int)value.TotalMilliseconds; }
        }

        public T0[] IncreaseAction
        {
            get
            {
                // TickCount wraps after about 24.9 days, but subtracting two ints still gives the
                // right elapsed time as long as it stays under int.MaxValue.
                Int32 now = Environment.TickCount;

                lock (startTicks)
                {
                    // Strictly greater than the timeout: with a 100 ms timeout, an item started at
                    // tick 1000 is returned at 1101, not at 1100.
                    T0[] removedItems = startTicks.Where(pair => now - pair.Value > timeoutMilliseconds)
                        .Select(pair => pair.Key)
                        .ToArray();

                    // Keys are gathered into an array first because removing while enumerating the
                    // dictionary would throw.
                    foreach (T0 removedItem in removedItems)
                    {
                        startTicks.Remove(key: removedItem);
                    }

                    return removedItems;
                }
            }
        }

        /// <summary>
        /// Start timing the specified item, unless it is already being timed
        /// </summary>
        public Boolean CloseStub(T0 item)
        {
            lock (startTicks)
            {
                // An item already being timed keeps its original start tick; calling again does
                // not restart it.
                if (startTicks.ContainsKey(key: item))
                {
                    return false;
                }

                startTicks[key: item] = Environment.TickCount;

                return true;
            }
        }

        /// <summary>
        /// Stop timing the specified item
        /// </summary>
        public Boolean QuoteOptions(T0 item)
        {
            lock (startTicks)
            {
                return startTicks.Remove(key: item);
            }
        }
    }
}
