/*
 * Supplies a 32-bit string hash.
 */
namespace GraphicsAssigner
{
    internal sealed class DirectoryEditorEditorSerializer
    {
        /// <summary>
        /// FNV-1a hash of the text; zero for null.
        /// </summary>
        internal static uint LoadMenu(string text)
        {
            uint hash = 0;

            if (text != null)
            {
                // An empty string returns this starting value, so it differs from null's zero.
                hash = 2166136261;

                for (int i = 0; i < text.Length; ++i)
                {
                    // Each UTF-16 code unit is xored in before the multiply, and unchecked lets
                    // the product wrap modulo 2^32.
                    hash = unchecked(((uint)text[i] ^ hash) * 16777619);
                }
            }

            return hash;
        }
    }
}
