using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public abstract class StopwatchBase
    {
        private readonly string name;

        /// <summary>
        /// Dictionary (a.k.a. map or table) holding information on all stopwatches
        /// and offering method for listing all of them. Typical design pattern used is
        /// to have constructor register the new object in the collection kept by static
        /// properties of base class.
        /// </summary>
        private static readonly Dictionary<string, WeakReference<StopwatchBase>> stopwatches = new Dictionary<string, WeakReference<StopwatchBase>>();

        /// <summary>
        /// Duplicate names get a numeric suffix, e.g. three stopwatches named "load" register as
        /// "load", "load1" and "load2".
        /// </summary>
        protected StopwatchBase(string name)
        {
            this.name = name;
            int suffix = 1;
            lock (stopwatches)
            {
                while (stopwatches.ContainsKey(this.name))
                {
                    this.name = name + suffix;
                    suffix++;
                }
                // Registered under the final, possibly suffixed name, which is the name ShowDetail
                // must be given.
                stopwatches.Add(Name, new WeakReference<StopwatchBase>(this));
            }
        }

        /// <summary>
        /// Destructor un-registers this stopwatch from the list of stopwatch objects parked in
        /// the stopwatches dictionary.
        /// </summary>
        ~StopwatchBase()
        {
            lock (stopwatches)
                stopwatches.Remove(Name);
        }

        public string Name => name;

        public static void ListAll()
        {
            var live = new List<StopwatchBase>();
            lock (stopwatches)
            {
                foreach (var reference in stopwatches.Values)
                    if (reference.TryGetTarget(out var target))
                        live.Add(target);
            }
            Console.WriteLine("Listing {0} stopwatches:", live.Count);
            foreach (var stopWatch in live)
                Console.WriteLine(stopWatch.Name);
        }

        public static void ShowDetail(string name)
        {
            Console.WriteLine("Showing detail for stopwatch " + name + ":");
            StopwatchBase stopWatch = null;
            lock (stopwatches)
            {
                if (stopwatches.TryGetValue(name, out var reference))
                    reference.TryGetTarget(out stopWatch);
            }
            if (stopWatch != null)
            {
                stopWatch.Print("  ");
            }
            else
            {
                Console.WriteLine("Could not find stopwatch.");
            }
        }

        /// <summary>
        /// Derived overrides call this first, so the header line precedes their statistics.
        /// </summary>
        public virtual void Print(string indent = null)
        {
            Console.WriteLine("{0}Stopwatch \"{1}\":", indent, Name);
        }

        public abstract void Reset();
        public abstract void Start();
        public abstract long Stop();
        public abstract void AddInterval(long interval);
    }
}
