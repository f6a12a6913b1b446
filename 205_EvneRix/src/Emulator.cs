using System.Text;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new StringBuilder(capacity)
    /// </summary>
    internal static class Emulator
    {
        internal static StringBuilder ChangeLine(int capacity)
        {
            return new StringBuilder(capacity);
        }
    }
}
