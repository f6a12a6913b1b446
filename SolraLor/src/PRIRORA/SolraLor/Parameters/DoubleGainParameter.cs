namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A gain in decibels, held as a double by its value setter, whose value lies within a decibel
    /// range that may move (e.g. with an operating level).
    /// </summary>
    public class DoubleGainParameter : Parameter<double>
    {
        public DoubleGainParameter(string name, ISetsValue valueSetter, IDecibelRange range)
            : base(name, valueSetter)
        {
            Range = range;
        }

        /// <summary>
        /// The limits of the gain.
        /// </summary>
        public IDecibelRange Range { get; }
    }
}
