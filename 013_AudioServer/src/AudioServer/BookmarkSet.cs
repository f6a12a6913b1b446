/*
 * Hashes a string into a 32-bit unsigned value by folding each character into a running state.
 */
namespace AudioServer;

internal sealed class BookmarkSet
{
    internal static uint AllocateDevice(string text)
    {
        // Null text skips the loop and returns 0, while empty text returns the starting constant
        // 2166136261 unchanged.
        uint hash = default;
        if (text != null)
        {
            hash = 2166136261u;
            for (int index = 0; index < text.Length; index++)
            {
                // Each UTF-16 code unit is XORed in before the multiply, so character order
                // changes the result; in the default unchecked context the product wraps modulo
                // 2^32.
                hash = ((uint)text[index] ^ hash) * 16777619u;
            }
        }
        return hash;
    }
}
