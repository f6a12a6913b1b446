/*
 * Creates a new MetersDisplayGroupBuilder and immediately runs its BuildGroups method.
 */
using System.Windows;

namespace MetersDisplay
{
    public static class NodeOutlineAttribute
    {
        public static void SearchActivity()
        {
            new MetersDisplayGroupBuilder().BuildGroups();
        }
    }
}
