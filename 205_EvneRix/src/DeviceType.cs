using System;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Type.GetTypeFromHandle(handle)
    /// </summary>
    internal static class DeviceType
    {
        internal static Type ChangeLine(RuntimeTypeHandle handle)
        {
            return Type.GetTypeFromHandle(handle);
        }
    }
}
