using System.Reflection;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Assembly.Load(assemblyString)
    /// </summary>
    internal static class DirectoryFactory
    {
        internal static Assembly EditOutline(string assemblyString)
        {
            return Assembly.Load(assemblyString);
        }
    }
}
