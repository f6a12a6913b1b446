namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Limits on filter trace processing.
    /// </summary>
    public class FilterTraceLimits
    {
        /// <summary>
        /// Upper limit on the number of points that we will process from a filter trace.
		/// </summary>
		public static double maxThresholdPointCount = 500;
    }
}
