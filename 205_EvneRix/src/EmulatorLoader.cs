using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: domain.AssemblyResolve += handler
    /// </summary>
    internal static class EmulatorLoader
    {
        internal static void EditOutline(AppDomain domain, ResolveEventHandler handler)
        {
            domain.AssemblyResolve += handler;
        }
    }
}
