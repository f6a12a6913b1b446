using System.Text;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: builder.Append(value)
    /// </summary>
    internal static class ConnectionAttribute
    {
        internal static StringBuilder ChangeLine(StringBuilder builder, string value)
        {
            return builder.Append(value);
        }
    }
}
