namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A range of levels in decibels, from its lower to its upper limit.
    /// </summary>
    public class DecibelRange : IDecibelRange
    {
        public double LowerLimitDecibels { get; set; }

        public double UpperLimitDecibels { get; set; }

        /// <summary>
        /// Sets the limits to the given maximum and minimum, both moved by shift decibels (the
        /// accumulated pad and operating level offsets).
        /// </summary>
        public void Configure(double maximumDecibels, double minimumDecibels, double shift)
        {
            UpperLimitDecibels = maximumDecibels + shift;
            LowerLimitDecibels = minimumDecibels + shift;
            RangeChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Raised when <see cref="Configure"/> has set new limits.
        /// </summary>
        public event System.EventHandler RangeChanged;

        public override string ToString()
        {
            return LowerLimitDecibels + "dB.." + UpperLimitDecibels + "dB";
        }
    }
}
