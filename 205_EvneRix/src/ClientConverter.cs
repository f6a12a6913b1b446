using System.Text;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: encoding.GetBytes(value)
    /// </summary>
    internal static class ClientConverter
    {
        internal static byte[] ChangeLine(Encoding encoding, string value)
        {
            return encoding.GetBytes(value);
        }
    }
}
