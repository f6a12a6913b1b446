namespace PRIRORA.RoutingEngine.Validation
{
    /// <summary>
    /// Provides extensions for validation code.
    /// </summary>
    public static class ValidationCodesExtensions
    {
        /// <summary>
        /// Determines whether this instance has the specified bit flag.
        /// </summary>
        /// <param name="validationCodes">The validation codes.</param>
        /// <param name="validationCode">The validation code.</param>
        /// <returns><c>true</c> if this instance has the specified bit flag; otherwise, <c>false</c>.</returns>
        public static bool HasBitFlag(this ValidationCodes validationCodes, ValidationCodes validationCode)
        {
            // True only when every bit of validationCode is set, so a multi-bit mask needs all its
            // bits; a zero mask always yields true.
            return (validationCodes & validationCode) == validationCode;
        }
    }
}
