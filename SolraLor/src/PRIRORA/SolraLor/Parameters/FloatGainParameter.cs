namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A gain in decibels whose value lies within a decibel range.
    /// </summary>
    public class FloatGainParameter : GainParameter
    {
        public FloatGainParameter(string name, ISetsValue valueSetter, DecibelRange range)
            : base(name, valueSetter)
        {
            Range = range;
        }

        /// <summary>
        /// The limits of the gain.
        /// </summary>
        public DecibelRange Range { get; }
    }
}
