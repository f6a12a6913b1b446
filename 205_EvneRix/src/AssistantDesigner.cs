using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: domain.ResourceResolve += handler
    /// </summary>
    internal static class AssistantDesigner
    {
        internal static void EditOutline(AppDomain domain, ResolveEventHandler handler)
        {
            domain.ResourceResolve += handler;
        }
    }
}
