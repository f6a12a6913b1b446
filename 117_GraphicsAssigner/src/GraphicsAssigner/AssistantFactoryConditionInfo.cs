/*
 * Computes a 32-bit FNV-1a hash over a string's UTF-16 characters, returning 0 for a null string.
 */
namespace GraphicsAssigner
{
    internal sealed class AssistantFactoryConditionInfo
    {
        internal static uint LoadCondition(string s)
        {
            var retVal = 0u;
            if (s != null)
            {
                retVal = (uint) 2166136261L;
                for (var i = 0; i < s.Length; i++)
                {
                    // Each full 16-bit char is XORed in, not its bytes; the multiply wraps modulo
                    // 2^32 in the default unchecked context.
                    retVal = (s[i] ^ retVal)*16777619u;
                }
            }
            return retVal;
        }
    }
}
