using System.Reflection;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Assembly.Load(rawAssembly)
    /// </summary>
    internal static class DeviceStack
    {
        internal static Assembly EditOutline(byte[] rawAssembly)
        {
            return Assembly.Load(rawAssembly);
        }
    }
}
