namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Scales real values within a range for crossfades and glides.
    /// </summary>
    public interface IScalesRealFunctionValues
    {
        /// <summary>
        /// Scale the value from [originalStartValue : originalEndValue] by the given factor
        /// newStartValue might be omitted
        /// </summary>
        /// <param name="originalStartValue"></param>
        /// <param name="originalEndValue"></param>
        /// <param name="scaleFraction"></param>
        /// <param name="newStartValue"></param>
        double ScaleValue(double originalStartValue, double originalEndValue, double scaleFraction = 1.0, double? newStartValue = null);

        /// <summary>
        /// Get the actual glide start and end values used when gliding across this range.
        /// </summary>
        void GetGlideInitialAndFinalValues(double startValue, double endValue, out double glideInitialValue, out double glideFinalValue);
    }
}
