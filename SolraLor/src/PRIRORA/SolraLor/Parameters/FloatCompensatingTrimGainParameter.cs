namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A compensated trim gain in decibels within a decibel range that also carries the default
    /// null offset of the device's gain compensation.
    /// </summary>
    public class FloatCompensatingTrimGainParameter : FloatCompensatedGainParameter
    {
        public FloatCompensatingTrimGainParameter(string name, ISetsValue valueSetter, DecibelRange range, float defaultNullOffset)
            : base(name, valueSetter, range)
        {
            DefaultNullOffset = defaultNullOffset;
        }

        /// <summary>
        /// The default null offset (dB) of the gain compensation.
        /// </summary>
        public float DefaultNullOffset { get; }
    }
}
