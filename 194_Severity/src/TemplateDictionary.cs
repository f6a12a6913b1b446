/*
 * Computes a 32-bit FNV-1a hash over a string's UTF-16 code units.
 */
namespace PRIRORA.Severity
{
    internal sealed class TemplateDictionary
    {
        internal static uint ClearLine(string text) 
        {
            uint hash = 0;
            // Null hashes to 0, while an empty string returns the offset basis unchanged.
            if (text != null)
            {
                hash = 2166136261;
                for (int i = 0; i < text.Length; i++)
                {
                    hash = (((uint)text[i]) ^ hash) * 16777619;
                }
            }
            return hash;
        }
    }
}
