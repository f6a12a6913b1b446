using System.IO;
using System.Reflection;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: assembly.GetManifestResourceStream(name)
    /// </summary>
    internal static class FormService
    {
        internal static Stream EditOutline(Assembly assembly, string name)
        {
            return assembly.GetManifestResourceStream(name);
        }
    }
}
