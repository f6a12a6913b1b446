namespace PRIRORA.IODevice
{
    /// <summary>
    /// Tolerances for comparing floating point parameter values, where exact equality would fail on
    /// rounding.
    /// </summary>
    public class TreeNodeInvoker
    {
        public const double childHandler = 0.001;

        public const double sessionPosition = 0.001;

        /// <summary>
        /// Checks deviation of two values
        /// </summary>
        /// <param name="childHandler">The first value to be checked</param>
        /// <param name="sessionPosition">The second value to be checked</param>
        /// <returns><c>true</c> will be returned if <paramref name="childHandler"/> and <paramref name="sessionPosition"/> deviates
        /// less than acceptable limitation, otherwise <c>false</c></returns>
        public static bool DetachMenu(double childHandler, double sessionPosition)
        {
            // The comparison is strict, so values exactly 0.001 apart count as different; for
            // example 1.0 and 1.0009 pass, but 1.0 and 1.002 do not.
            return (System.Math.Abs(value: childHandler - sessionPosition) < TreeNodeInvoker.childHandler);
        }

        /// <summary>
        /// Checks deviation of two values
        /// </summary>
        /// <param name="childHandler">The first value to be checked</param>
        /// <param name="sessionPosition">The second value to be checked</param>
        /// <returns><c>true</c> will be returned if <paramref name="childHandler"/> and <paramref name="sessionPosition"/> deviates
        /// less than acceptable limitation, otherwise <c>false</c></returns>
        public static bool SearchServer(double childHandler, double sessionPosition)
        {
            // Uses the second tolerance, which is currently equal to the first, so both methods
            // give the same result until one of the constants changes.
            return (System.Math.Abs(value: childHandler - sessionPosition) < TreeNodeInvoker.sessionPosition);
        }
    }
}
