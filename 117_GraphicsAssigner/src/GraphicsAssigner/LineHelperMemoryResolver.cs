/*
 * Computes the 32-bit FNV-1a hash of a string: each UTF-16 char is XORed into the running value,
 * then multiplied by the prime, wrapping on overflow.
 */
namespace GraphicsAssigner
{
    internal sealed class LineHelperMemoryResolver
    {
        internal static uint CopyResource(string previousKeywords)
        {
            // 2166136261 = FNV offset basis
            // 16777619 = FNV prime
            uint num = default(uint);
            // A null string hashes to 0, but an empty string returns the offset basis.
            if (previousKeywords != null)
            {
                num = 2166136261u;
                for (int i = 0; i < previousKeywords.Length; i++)
                {
                    num = (previousKeywords[i] ^ num) * 16777619u;
                }
            }
            return num;
        }
    } 
}
