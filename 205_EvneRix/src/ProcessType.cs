using System.ComponentModel;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: resources.GetObject(name)
    /// </summary>
    internal static class ProcessType
    {
        internal static object ChangeLine(ComponentResourceManager resources, string name)
        {
            return resources.GetObject(name);
        }
    }
}
