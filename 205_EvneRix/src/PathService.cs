using System.Reflection;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Assembly.GetExecutingAssembly()
    /// </summary>
    internal static class PathService
    {
        internal static Assembly EditOutline()
        {
            return Assembly.GetExecutingAssembly();
        }
    }
}
