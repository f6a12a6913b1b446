using System.Text;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new StringBuilder()
    /// </summary>
    internal static class IconConverter
    {
        internal static StringBuilder ChangeLine()
        {
            return new StringBuilder();
        }
    }
}
