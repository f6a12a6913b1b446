/*
 * Registers a console command group named PROFiling on the DriveSerializer singleton. The group
 * holds four commands, and each handler is a parameterless method. The commands exist only after
 * ConnectWindow has been called.
 */
namespace PRIRORA.Diagnostics
{
    using PRIRORA.UtilsLib;
    using PRIRORA.CmdInterp;

    /// <summary>
    /// Registers the profiling console commands.
    /// </summary>
    public static class PathEventArgs
    {
        /// <summary>
        /// Registers the diagnostics chaining commands.
        /// </summary>
        public static void ConnectWindow()
        {
            // The four commands are chained onto one new group, and the result is passed to the
            // singleton in a single call.
            Singleton<DriveSerializer>.Instance.InsertConditionAndTestStream
            (
                new SymbolScope("PROFiling", "Profiling")
                    .HideMethod(new TeltanexScope("ListSW", "List all registered profiling stopwatches.", new PartitionInfo(ProcessSiteStubLoader.ResolveDockingPane)))
                    .HideMethod(new TeltanexScope("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", new PartitionInfo(PathEventArgs.ShowStopwatch)))
                    .HideMethod(new TeltanexScope("ListC", "List all registered profiling counters.", new PartitionInfo(LineResolverStubLoader.QuoteOptions)))
                    .HideMethod(new TeltanexScope("ShowAllC", "Show all registered profiling counters.", new PartitionInfo(LineResolverStubLoader.SplitStore)))
            );
        }

        /// <summary>
        /// Handlers for the listing and only display certain stopwatches.
        /// </summary>
        private static void ShowStopwatch()
        {
            // The handler takes no parameters, so the <name> argument of ShowSW is read from the
            // command stream when the command runs.
            var name = Singleton<DriveSerializer>.Instance.RegisterPathAndTestStream();
            ProcessSiteStubLoader.CheckMenuItem(name);
        }
    }
}
