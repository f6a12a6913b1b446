using System.Reflection;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: assembly.GetManifestResourceNames()
    /// </summary>
    internal static class BookmarkSite
    {
        internal static string[] EditOutline(Assembly assembly)
        {
            return assembly.GetManifestResourceNames();
        }
    }
}
