/*
 * Records when each item was added and hands back items older than a set timeout, dropping them as
 * it does. LoadMenu adds an absent item, GenerateAssembly removes one early, and reading
 * UncheckStream collects and removes expired ones, all under one lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    internal sealed class DirectoryManagerEditorSerializer<T>
    {
        private readonly Dictionary<T, int> timestamps = new Dictionary<T, int>();
        private int timeoutMilliseconds;

        public TimeSpan PublishSelection
        {
            get => TimeSpan.FromMilliseconds(timeoutMilliseconds);

            // The cast truncates fractional milliseconds, so 1.5 ms is stored as 1.
            set => timeoutMilliseconds = (int)value.TotalMilliseconds;
        }

        public T[] UncheckStream
        {
            get
            {
                int startTime = Environment.TickCount;
                lock (timestamps)
                {
                    // The int subtraction stays correct when TickCount wraps. With timeout 5000,
                    // an item added at 1000 expires when read at 6001 but not at 6000, since the
                    // test is strictly greater.
                    var result = timestamps
                        .Where(keyValuePair => startTime - keyValuePair.Value > timeoutMilliseconds)
                        .Select(keyValuePair => keyValuePair.Key)
                        .ToArray();
                    // Keys are copied to an array first because removing while enumerating the
                    // dictionary would throw.
                    foreach (var key in result)
                    {
                        timestamps.Remove(key);
                    }
                    return result;
                }
            }
        }

        public bool LoadMenu(T item)
        {
            lock (timestamps)
            {
                if (timestamps.ContainsKey(item))
                {
                    // An item already present keeps its original timestamp; re-adding does not
                    // refresh it.
                    return false;
                }
                timestamps[item] = Environment.TickCount;
                return true;
            }
        }

        public bool GenerateAssembly(T item)
        {
            lock (timestamps)
            {
                return timestamps.Remove(item);
            }
        }
    }
}
