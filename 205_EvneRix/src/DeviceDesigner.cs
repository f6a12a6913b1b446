using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: AppDomain.CurrentDomain
    /// </summary>
    internal static class DeviceDesigner
    {
        internal static AppDomain EditOutline()
        {
            return AppDomain.CurrentDomain;
        }
    }
}
