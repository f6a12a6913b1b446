using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: args.Name
    /// </summary>
    internal static class DeviceToken
    {
        internal static string EditOutline(ResolveEventArgs args)
        {
            return args.Name;
        }
    }
}
