namespace PRIRORA.Severity
{
    /// <summary>
    /// Computes hash values of strings, which are faster to compare than
    /// the strings themselves.
    /// </summary>
    internal sealed class ConfigStack
    {
        /// <summary>
        /// Computes the 32-bit FNV-1a hash of a string.
        /// </summary>
        /// <param name="currentCategory">The string to hash</param>
        /// <returns>The hash value, or 0 for null</returns>
        internal static uint ProcessVector(string currentCategory)
        {
            // A null string returns 0, while an empty string returns the offset basis, so the two
            // hash differently.
            uint hash = 0;

            if (currentCategory != null)
            {
                // This is the FNV-1a 32-bit offset basis.
                hash = 0x811c9dc5;

                for (var i = 0; i < currentCategory.Length; ++i)
                {
                    // Each whole 16-bit char is xored in, not separate bytes. The uint product
                    // wraps modulo 2^32 in the default unchecked context.
                    hash = (currentCategory[i] ^ hash) * 16777619;
                }
            }

            return hash;
        }
    }
}
