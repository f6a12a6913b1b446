using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: exception.GetBaseException()
    /// </summary>
    internal static class ProjectConverter
    {
        internal static Exception ChangeLine(Exception exception)
        {
            return exception.GetBaseException();
        }
    }
}
