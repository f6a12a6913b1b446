namespace PRIRORA.Severity
{
    /// <summary>
    /// FNV-1a hash function (from http://en.wikipedia.org/wiki/Fowler_Noll_Vo_hash). 
    /// </summary>
    internal sealed class TeltanexResolver
    {
        /// <summary>
        /// Computes the FNV hash for the given string.
        /// </summary>
        /// <param name="s">The string to hash.</param>
        /// <returns>Hash value.</returns>
        internal static uint UnregisterMemory(string s)
        {
            // A null string hashes to 0, while an empty string yields the offset basis.
            uint result = 0;
            if (s != null)
            {
                result = 2166136261;
                for (int i = 0; i < s.Length; i++)
                {
                    // Each whole UTF-16 char is XORed in, not its bytes; uint multiplication wraps
                    // modulo 2^32 in the default unchecked context.
                    result = ((s[i] ^ result) * 16777619);
                }
            }
            return result;
        }
    }
}
