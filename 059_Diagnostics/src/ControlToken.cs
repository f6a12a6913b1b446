/*
 * Registers a "PROFiling" command group with the DatabaseScope singleton. It binds four commands:
 * ListSW, ListC and ShowAllC go straight to handlers in the Utils types, and ShowSW goes to
 * ShowStopwatch. ShowStopwatch fetches its name argument from the interpreter and forwards it. The
 * commands exist only after DeployCommand has run.
 */
namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Registers the profiling commands with the command line.
    /// </summary>
    public static class ControlToken
    {
        #region Commands

        /// <summary>
        /// Each ToolbarOptions pairs a command name with its help text and a StoreLayout that wraps
        /// a parameterless handler. The chained SelectIcon calls add the commands to the site
        /// before ConnectStore receives it.
        /// </summary>
        public static void DeployCommand()
        {
            PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.ConnectStore(
                new PRIRORA.CmdInterp.DatabaseSite("PROFiling", "Profiling")
                    .SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("ListSW", "List all registered profiling stopwatches.", new PRIRORA.CmdInterp.StoreLayout(Utils.WindowQueueAspectToken.QuoteStub)))
                    .SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", new PRIRORA.CmdInterp.StoreLayout(ShowStopwatch)))
                    .SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("ListC", "List all registered profiling counters.", new PRIRORA.CmdInterp.StoreLayout(Utils.MenuItemContextAspectToken.ExitXmlFile)))
                    .SelectIcon(new PRIRORA.CmdInterp.ToolbarOptions("ShowAllC", "Show all registered profiling counters.", new PRIRORA.CmdInterp.StoreLayout(Utils.MenuItemContextAspectToken.UncheckRegistry)))
                );
        }

        /// <summary>
        /// Show the details of the profiling stopwatch named on the command line.
        /// </summary>
        static void ShowStopwatch()
        {
            // The handler takes no parameters, so the stopwatch name is pulled from the
            // interpreter singleton through FindDrive rather than passed in.
            string name = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.DatabaseScope>.Instance.FindDrive();
            Utils.WindowQueueAspectToken.ExtractTextFile(name);
        }

        #endregion
    }
}
