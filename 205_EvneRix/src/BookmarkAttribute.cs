using System.Windows.Forms;

namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: new Button()
    /// </summary>
    internal static class BookmarkAttribute
    {
        internal static Button ChangeLine()
        {
            return new Button();
        }
    }
}
