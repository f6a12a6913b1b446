/*
 * Registers a profiling command group named PROFiling with the ControlToken singleton. Four
 * entries are chained onto the group, and each pairs a command name and help text with a handler.
 * Three of the handlers live in other classes. ShowSW goes through ExpandTreeNode, which first
 * obtains the stopwatch name.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class QueueProvider
    {
        public static void LoadMenuItem()
        {
            Singleton<ControlToken>.Instance.ToggleStream(
            
                new AddinType("PROFiling", "Profiling")
                    .ToggleConnection(new Symbol("ListSW", "List all registered profiling stopwatches.",
                        new MenuItemSite(FormStreamPaneSite.Exit)))
                    .ToggleConnection(new Symbol("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>",
                        new MenuItemSite(ExpandTreeNode)))
                    .ToggleConnection(new Symbol("ListC", "List all registered profiling counters.",
                        new MenuItemSite(MenuSetPaneSite.DisconnectServer)))
                    .ToggleConnection(new Symbol("ShowAllC", "Show all registered profiling counters.",
                        new MenuItemSite(MenuSetPaneSite.CloseConfig)))
            );
        }

        /// <summary>
        /// Obtains the &lt;name&gt; text that the ShowSW help describes and passes it to
        /// FormStreamPaneSite.ToggleConnection to show that stopwatch.
        /// </summary>
        private static void ExpandTreeNode()
        {
            var name = Singleton<ControlToken>.Instance.SelectTextFile();
            FormStreamPaneSite.ToggleConnection(name);
        }
    }

}
