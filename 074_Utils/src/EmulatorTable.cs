/*
 * Keeps a two-way map that gives each distinct value a unique non-negative integer key. Every
 * operation takes one lock, so both dictionaries always change together. Adding a value that is
 * already present fails instead of issuing a second key. Removal drops both directions, and
 * lookups work from either side. Key and value listings are copied into arrays inside the lock, so
 * callers enumerate a snapshot.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

namespace PRIRORA.UtilsLib
{
    public class EmulatorTable<T> : ContextTable, IEnumerable<T> 
        where T: class
    {
        private readonly Dictionary<T, int> valueToKeyMap = 
            new Dictionary<T,int>();

        private readonly Dictionary<int, T> keyToValueMap =
            new Dictionary<int, T>();

        private readonly object keyLock = new object();
        private int lastKey;

        public EmulatorTable() { }

        public bool DisconnectXmlFile(T value, out int key)
        {
            lock (keyLock)
            {
                if (valueToKeyMap.ContainsKey(value))
                {
                    // Duplicates are rejected with -1, so each value maps to exactly one key.
                    key = -1;
                    return false;
                }
                else
                {
                    key = FreeSelection();
                    // -1 means no free key remains, and nothing is stored.
                    if (key == -1) { return false; }
                    keyToValueMap[key] = value;
                    valueToKeyMap[value] = key;
                    return true;
                }
            }
        }

        public bool SortTemplate(T value)
        {
            int key;
            lock (keyLock)
            {
                if (!valueToKeyMap.TryGetValue(value, out key))
                {
                    return false;
                }
                else
                {
                    valueToKeyMap.Remove(value);
                    keyToValueMap.Remove(key);
                    return true;
                }
            }
        }

        public override int[] FreeControl
        {
            get
            {
                lock (keyLock)
                {
                    return valueToKeyMap.Values.ToArray();
                }
            }
        }

        public bool ReducePane(T value, out int key)
        {
            lock (keyLock)
            {
                return valueToKeyMap.TryGetValue(value, out key);
            }
        }

        public bool ViewEmulator(int key, out T value)
        {
            lock (keyLock)
            {
                return keyToValueMap.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Searches upward from the last issued key for one not in use, wrapping from
        /// Int32.MaxValue to 0. On an empty table it returns 0. With 0, 1 and 2 taken and lastKey
        /// at 2, it steps to 3. The count check runs first so the loop cannot spin forever when
        /// every key is taken. Callers must already hold keyLock.
        /// </summary>
        private int FreeSelection()
        {
            if (keyToValueMap.Count == Int32.MaxValue)
            {
                return -1;
            }
            while (keyToValueMap.ContainsKey(lastKey))
            {
                if (lastKey == Int32.MaxValue)
                {
                    lastKey = 0;
                }
                else
                {
                    lastKey++;
                }
            }

            return lastKey;
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] values;
            lock (keyLock)
            {
                values = valueToKeyMap.Keys.ToArray();
            }
            return values.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
