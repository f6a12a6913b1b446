using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base for named stopwatches. Every instance registers itself in a static table so the static
    /// methods can list and print them by name.
    /// </summary>
    public abstract class FileInvoker
    {
        #region Constructor
        /// <summary>
        /// Constructs a new FileInvoker with the specified name.
        /// </summary>
        protected FileInvoker(string name)
        {
            // A taken name gets the lowest free numeric suffix on the requested name, so "load"
            // three times gives "load", "load1" and "load2". This table is separate from the one
            // in ActivatorEventArgs, so the same name can appear in both.
            this.name = name;
            int suffix = 1;
            while (counters.ContainsKey(this.name))
            {
                this.name = name + suffix;
                suffix++;
            }

            counters.Add(AddProcess, new WeakReference<FileInvoker>(this));
        }

        private static readonly Dictionary<string, WeakReference<FileInvoker>> counters = new Dictionary<string, WeakReference<FileInvoker>>();

        /// <summary>
        /// Finalizes the FileInvoker.
        /// </summary>
        ~FileInvoker()
        {
            counters.Remove(AddProcess);
        }
        #endregion

        #region Properties

        private readonly string name;
        /// <summary>
        /// Returns the name of the counter.
        /// </summary>
        public string AddProcess
        {
            get
            {
                return name;
            }
        }
        #endregion

        /// <summary>
        /// Emits the names of all counters.
        /// </summary>
        public static void BuildAddin()
        {
            Console.WriteLine("Listing {0} stopwatches:", counters.Count);
            foreach (string counter in counters.Keys)
            {
                Console.WriteLine(counter);
            }
        }

        /// <summary>
        /// Emits the counts for a named counter.
        /// </summary>
        /// <param name="name">The name of the counter whose count values are to be emitted.</param>
        public static void SortOptions(string name)
        {
            Console.WriteLine("Showing detail for stopwatch " + name + ":");
            FileInvoker counter;
            WeakReference<FileInvoker> entry;
            // Expects the final, possibly suffixed name. An unknown name still prints the header
            // line first.
            if (counters.TryGetValue(name, out entry) && entry.TryGetTarget(out counter))
            {
                counter.DisconnectEmulator("  ");
            }
            else
            {
                Console.WriteLine("Could not find stopwatch.");
            }
        }

        /// <summary>
        /// Resets the counts.
        /// </summary>
        public abstract void ViewEmulator();

        /// <summary>
        /// Starts a count operation.
        /// </summary>
        public abstract void FreeSelection();

        /// <summary>
        /// Stops a count operation and records counts.
        /// </summary>
        public abstract long RebuildForm();

        /// <summary>
        /// Manually records a count.
        /// </summary>
        /// <param name="count">The count being record.</param>
        public abstract void OrderSymbol(long count);

        /// <summary>
        /// Emits the counts recorded in this count.
        /// </summary>
        /// <param name="prefix">A prefix for the emitted text.</param>
        public virtual void DisconnectEmulator(string prefix = null)
        {
            // Subclasses call this first so that the header comes before their own lines.
            Console.WriteLine(@"{0}Stopwatch ""{1}"":", prefix, AddProcess);
        }
    }
}
