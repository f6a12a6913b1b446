namespace PRIRORA.Diagnostics
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A collector of method calls profiles
    /// </summary>
    internal class AddinLayout : EmulatorService<Dictionary<string, uint>, KeyValuePair<string, uint>>
    {
        public AddinLayout()
        {
        }

        /// <summary>
        /// The pool of method call profiles.
        /// </summary>
        private static readonly ProjectStream<AddinLayout> rootUri = new ProjectStream<AddinLayout>();

        /// <summary>
        /// Gets a method profiler from the pool.
        /// </summary>
        /// <returns>Method profiler from the pool.</returns>
        public static AddinLayout JoinEmulator()
        {
            // Profiles come from a shared static pool, so one that has been freed may come back
            // here with counts still in it.
            return rootUri.JoinEmulator();
        }
        /// <summary>
        /// Return the method's seen by this profile.
        /// </summary>
        public string[] RegisterPath
        {
            get
            {
                // Keys in a Dictionary are already unique, so Distinct changes nothing; the lock
                // guards against OrderStore running at the same time.
                lock (this.sessionPosition)
                {
                    // Extract all the keys. There should be no duplicates due to the structure of the data.
                    return this.sessionPosition.Keys.Distinct().ToArray();
                }
            }
        }

        /// <summary>
        /// Record one more call of the given method.
        /// </summary>
        /// <param name="sessionPosition">The method info.</param>
        public void OrderStore(string sessionPosition)
        {
            lock (this.sessionPosition)
            {
                if (this.sessionPosition.TryGetValue(sessionPosition, out var callCount))
                {
                    // Overflows silently at uint.MaxValue if the code is not checked, and the
                    // count goes back to 0.
                    this.sessionPosition[sessionPosition] = ++callCount;
                }
                else
                {
                    this.sessionPosition[sessionPosition] = 1;
                }
            }
        }

        /// <summary>
        /// Return the number of times we've seen a method.
        /// </summary>
        /// <param name="sessionPosition">Method info of the method to lookup.</param>
        /// <returns></returns>
        public uint SearchMenuItem(string sessionPosition)
        {
            lock (this.sessionPosition)
            {
                // A method that was never seen gives 0, not an error.
                return this.sessionPosition.TryGetValue(sessionPosition, out var result) ? result : 0;
            }
        }
        /// <summary>
        /// Return this profile to the pool.
        /// </summary>
        public override void Free()
        {
            // Only returns the object to the pool. The counts are not cleared here, and the caller
            // must not use the object afterwards.
            rootUri.RegisterPath(this);
        }
    }
}
