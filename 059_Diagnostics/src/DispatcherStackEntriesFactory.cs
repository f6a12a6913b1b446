/*
 * Counts how often each string key is seen, in a dictionary inherited from the base class, and
 * hands out instances through a shared static pool. Get takes an instance from the pool and Free
 * gives it back; every read and write locks the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics {
    class DispatcherStackEntriesFactory : DockingPaneToken<Dictionary<string, uint>, KeyValuePair<string, uint>> {
        public DispatcherStackEntriesFactory() {
        }
        private static readonly MemoryPool<DispatcherStackEntriesFactory> pool = new MemoryPool<DispatcherStackEntriesFactory>();

        public static DispatcherStackEntriesFactory Get() {
            return pool.Get();
        }

		public string[] UniqueStackKeys {
			get {
				lock (nextLine) {
					return nextLine.Keys.Distinct().ToArray();
				}
			}
		}

		public void Increment(string key) {
			uint val;
			lock (nextLine) {
				if (nextLine.TryGetValue(key, out val)) {
					// An existing key goes up by one; an unseen key starts at 1.
					nextLine[key] = ++val;
				}
				else {
					nextLine[key] = 1;
				}
		    }
		}

        public uint Count(string key) {
            uint val;
            lock (nextLine) {
                // A key that was never incremented reads as 0, not as an error.
                return nextLine.TryGetValue(key, out val) ? val : 0;
            }
        }

        public override void Free() {
            pool.Free(this);
        }
    }
}
