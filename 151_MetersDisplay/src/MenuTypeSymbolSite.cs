/*
 * Entry point: each call builds a new ProcessInfoSymbolSite and calls its BuildGroups.
 */
using System.Windows;

namespace MetersDisplay
{
    public static class MenuTypeSymbolSite
    {
        public static void TogglePlugin()
        {
            new ProcessInfoSymbolSite()
                .BuildGroups();
        }
    }
}
