namespace PRIRORA.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Registers the profiling console commands.
    /// </summary>
    public static class ProjectInvoker
    {
        /// <summary>
        /// Adds the profiling command set to the command interpreter.
        /// </summary>
        public static void RegisterCommands()
        {
            // The four commands share one command set, so they appear together under the profiling
            // prefix.
            Singleton<CommandStream>.Instance.RebuildDialog(
                new DatabaseDictionary("PROFiling", "Profiling")
                    .ResolvePackage(new AspectResolver("ListSW", "List all registered profiling stopwatches.", new AddinInfo(BookmarkSite.FreeNetwork)))
                    .ResolvePackage(new AspectResolver("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", new AddinInfo(ShowStopwatch)))
                    .ResolvePackage(new AspectResolver("ListC", "List all registered profiling counters.", new AddinInfo(MenuItemEditor.PublishDialog)))
                    .ResolvePackage(new AspectResolver("ShowAllC", "Show all registered profiling counters.", new AddinInfo(MenuItemEditor.JoinSelection))));
        }

        /// <summary>
        /// Shows the details of the stopwatch named on the command line.
        /// </summary>
        private static void ShowStopwatch()
        {
            // The stream from the command interpreter holds the stopwatch name typed after ShowSW.
            BookmarkSite.DetachMenuItem(Singleton<CommandStream>.Instance.DeployStream());
        }
    }
}
