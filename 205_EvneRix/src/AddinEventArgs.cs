using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: exception.Message
    /// </summary>
    internal static class AddinEventArgs
    {
        internal static string ChangeLine(Exception exception)
        {
            return exception.Message;
        }
    }
}
