using System.Reflection;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: Assembly.GetExecutingAssembly()
    /// </summary>
    internal static class AddinAttribute
    {
        internal static Assembly ChangeLine()
        {
            return Assembly.GetExecutingAssembly();
        }
    }
}
