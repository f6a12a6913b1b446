namespace PRIRORA.DanteDotNet.Profiling
{
    /// <summary>
    /// One piece of work that took longer than the profiler allows: when it started and how long
    /// it ran, both in stopwatch ticks, and what it was.
    /// </summary>
    public sealed class TimedWorkRecord
    {
        public TimedWorkRecord(long startTimeTicks, long durationTicks, string callingContext)
        {
            StartTimeTicks = startTimeTicks;
            DurationTicks = durationTicks;
            CallingContext = callingContext;
        }

        public long StartTimeTicks { get; }

        public long DurationTicks { get; }

        public string CallingContext { get; }

        public override string ToString()
        {
            return $"{CallingContext}: {DurationTicks} ticks at {StartTimeTicks}";
        }
    }
}
