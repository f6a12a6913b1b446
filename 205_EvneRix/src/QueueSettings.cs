using System.Text;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: builder.ToString()
    /// </summary>
    internal static class QueueSettings
    {
        internal static string ChangeLine(StringBuilder builder)
        {
            return builder.ToString();
        }
    }
}
