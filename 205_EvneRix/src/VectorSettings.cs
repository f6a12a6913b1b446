using System.Reflection;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: assembly.FullName
    /// </summary>
    internal static class VectorSettings
    {
        internal static string ChangeLine(Assembly assembly)
        {
            return assembly.FullName;
        }
    }
}
