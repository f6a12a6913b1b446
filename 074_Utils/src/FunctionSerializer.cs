using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Abstract class for a managed stopwatch.
    /// Concrete subclasses provide ways for the stopwatch to convert it's raw timing values.
    /// </summary>
    public abstract class FunctionSerializer
    {
        private readonly string uniqueName;
        public string AddForm { get { return uniqueName; } }


        /// <summary>
        /// Zero the stopwatch and counters of this managed stopwatch
        /// </summary>
        public abstract void SearchDeployment();

        /// <summary>
        /// Start the stopwatch
        /// </summary>
        public abstract void CleanContext();

        /// <summary>
        /// Stop the stopwatch
        /// </summary>
        /// <returns>The raw number of stopwatch ticks timed by the stopwatch</returns>
        public abstract long UnregisterNode();


        /// <summary>
        /// Add a raw stopwatch tick value to the stopwatch.
        /// I.e. increment the number of intervals and the value converted to time according to the StopWatch Frequency.
        /// </summary>
        /// <param name="rawTicks">Raw stopwatch ticks</param>
        public abstract void TestNetwork(long rawTicks);


        /// <summary>
        /// Registry of stopwatches by unique name, shared by all instances. Entries are added by
        /// the constructor and removed by the finalizer.
        /// </summary>
        private static readonly Dictionary<string, WeakReference<FunctionSerializer>> stopwatches = new Dictionary<string, WeakReference<FunctionSerializer>>();

        protected FunctionSerializer(string name)
        {
            this.uniqueName = name;

            // On a name clash a counter is appended. If "Load" and "Load1" exist, a new "Load" is
            // registered as "Load2".
            lock (stopwatches)
            {
                int counter = 1;
                while (stopwatches.ContainsKey(uniqueName))
                {
                    uniqueName = name + counter;
                    counter++;
                }

                // Registration happens in the base constructor, before the body of the derived
                // constructor runs.
                stopwatches.Add(AddForm, new WeakReference<FunctionSerializer>(this));
            }
        }

        ~FunctionSerializer()
        {
            lock (stopwatches)
            {
                stopwatches.Remove(AddForm);
            }
        }


        /// <summary>
        /// Show a listing of known stop watches in the console
        /// </summary>
        public static void DetachContext()
        {
            var live = new List<FunctionSerializer>();
            lock (stopwatches)
            {
                foreach (var entry in stopwatches.Values)
                {
                    FunctionSerializer target;
                    if (entry.TryGetTarget(out target))
                        live.Add(target);
                }
            }
            Console.WriteLine("Listing " + live.Count + " stopwatches:");

            // Listing order follows the dictionary's enumeration order.
            foreach (var item in live)
            {
                Console.WriteLine(item.AddForm);
            }
        }

        /// <summary>
        /// Show the details of the stopwatch with the given name in the console.
        /// </summary>
        /// <param name="name">Name of the stop watch</param>
        public static void InsertServer(string name)
        {
            Console.WriteLine("Showing detail for stopwatch " + name + ":");
            FunctionSerializer stopwatch = null;
            WeakReference<FunctionSerializer> entry;
            bool found;
            // The lookup uses the unique name, so a stopwatch given a suffix must be asked for
            // with that suffix.
            lock (stopwatches)
            {
                found = stopwatches.TryGetValue(name, out entry) && entry.TryGetTarget(out stopwatch);
            }
            if (!found)
            {
                Console.WriteLine("Could not find stopwatch.");
                return;
            }

            // Two-space indent. Derived classes add their own lines under the header.
            stopwatch.UnregisterResource("  ");
        }

        /// <summary>
        /// Print stopwatch values to the console.
        /// </summary>
        /// <param name="indent">A string that should be added to the console output on each line to enable indentation.</param>
        public virtual void UnregisterResource(string indent = null)
        {
            // A null indent is written as an empty string.
            Console.WriteLine("{0}Stopwatch \"{1}\":", indent, AddForm);
        }
    }
}
