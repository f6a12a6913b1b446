namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Times an activity that runs for the specified number of intervals, also tracking the minimum and maximum durations.
    /// </summary>
    public class DockingPaneDictionary : ProcessProvider
    {
        /// <summary>
        /// Sentinels: before any recording, Min and Max convert these extreme values. BuildGroup
        /// does not clear them, so they span every recording since construction.
        /// </summary>
        private long minimum = long.MaxValue;
        private long maximum = long.MinValue;
        /// <summary>
        /// Initializes a new instance of the <see cref="DockingPaneDictionary"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="intervals">The intervals.</param>
        public DockingPaneDictionary(string name, int intervals = 10000) : base(name, intervals) { }

        /// <summary>
        /// Gets the maximum duration of an interval, in milliseconds.
        /// </summary>
        public float ReduceDialog
        {
            get { return MethodOptions.ProcessVector(maximum); }
        }

        /// <summary>
        /// Gets the minimum duration of an interval, in milliseconds.
        /// </summary>
        public float OpenWindow
        {
            get { return MethodOptions.ProcessVector(minimum); }
        }

        /// <summary>
        /// Records an interval duration in the stopwatch.
        /// </summary>
        /// <param name="current">The duration.</param>
        public override void RegisterToolbox(long current)
        {
            // The base keeps only a sample, but min and max see every value, including those the
            // sample discards.
            base.RegisterToolbox(current);

            // Two separate ifs, so the first value recorded sets both bounds.
            if (current < minimum) minimum = current;
            if (current > maximum) maximum = current;
        }

        /// <summary>
        /// Prints the statistics of the stopwatch, including the minimum and maximum (to System.Console.Out).
        /// </summary>
        public override void AddDisk(string prefix = null)
        {
            base.AddDisk(prefix);
            System.Console.WriteLine("{0}  Min: {1} Max: {2}", prefix, OpenWindow, ReduceDialog);
        }
    }
}
