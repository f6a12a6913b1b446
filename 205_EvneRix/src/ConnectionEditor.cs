using System.Reflection;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: assembly.FullName
    /// </summary>
    internal static class ConnectionEditor
    {
        internal static string EditOutline(Assembly assembly)
        {
            return assembly.FullName;
        }
    }
}
