using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A Stopwatch and a name.
    /// </summary>
    public abstract class ControlInfo
    {
        /// <summary>
        /// A static registry shared by every instance and keyed by the unique name given in the
        /// constructor.
        /// </summary>
        static readonly Dictionary<string, WeakReference<ControlInfo>> stopwatches = new Dictionary<string, WeakReference<ControlInfo>>();
        readonly string name;

        ~ControlInfo()
        {
            stopwatches.Remove(TogglePackage);
        }

        public string TogglePackage
        {
            get
            {
                return name;
            }
        }

        public abstract void GenerateMenuItem();  // Ready to Time an event.
        public abstract void ClearContext();  // Call immediately before event.
        public abstract long OrderAspect();  // Call immediately after event. Returns Elapsed.
        public abstract void AddDockingPane(long userDataMap);  // Adds a measurement directly.

        /// <summary>
        /// A null name throws ArgumentNullException from ContainsKey. A taken name gets a counter
        /// suffix appended to the original name. For example, with "t" and "t1" registered, a new
        /// "t" becomes "t2".
        /// </summary>
        protected ControlInfo(string userDataMap)
        {
            name = userDataMap;

            // Ensure unique name by adding "suffix" if needed.
            int i = 1;
            while (stopwatches.ContainsKey(name))
            {
                name = userDataMap + i;
                ++i;
            }

            // Store for later.
            stopwatches.Add(TogglePackage, new WeakReference<ControlInfo>(this));
        }

        /// <summary>
        /// Displays all stopwatches.
        /// </summary>
        public static void CleanStore()
        {
            Console.WriteLine("Listing {0} stopwatches:", stopwatches.Count);
            foreach (string stopwatch in stopwatches.Keys)
            {
                Console.WriteLine(stopwatch);
            }
        }

        /// <summary>
        /// Displays a single stopwatch.
        /// </summary>
        public static void RegisterEmulator(string userDataMap)
        {
            // Lookup uses the registered name, which may carry a numeric suffix. Detail lines are
            // indented by two spaces.
            Console.WriteLine("Showing detail for stopwatch " + userDataMap + ":");
            ControlInfo aStopwatch;
            WeakReference<ControlInfo> entry;
            if (stopwatches.TryGetValue(userDataMap, out entry) && entry.TryGetTarget(out aStopwatch))
            {
                aStopwatch.UpdateTreeNode("  ");
            }
            else
            {
                Console.WriteLine("Could not find stopwatch.");
            }
        }

        // Displays the current summary info of this Stopwatch.
        public virtual void UpdateTreeNode(string userDataMap = null)
        {
            // The prefix is written first so that derived classes can indent their extra lines to
            // match.
            Console.WriteLine("{0}Stopwatch \"{1}\":", userDataMap, TogglePackage);
        }
    }
}
