using System;
using System.ComponentModel;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new ComponentResourceManager(type)
    /// </summary>
    internal static class ActivityStream
    {
        internal static ComponentResourceManager ChangeLine(Type type)
        {
            return new ComponentResourceManager(type);
        }
    }
}
