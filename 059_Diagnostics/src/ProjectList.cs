namespace PRIRORA.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Class to show the contents of the Profile Store.
    /// </summary>
    /// <remarks>
    /// C# equivalent of namespace Diagnostics
    ///     class ProfileDrySend
    /// </remarks>
    public static class ProjectList
    {
        public static void ProcessVector()
        {
            // Builds the PROFiling menu with four commands. Each StoreEditor pairs a command name
            // and help text with its handler. UnregisterActivator returns the menu, so the calls
            // chain.
            Singleton<AspectService>.Instance.CleanAssembly(
                new MenuSite("PROFiling", "Profiling")
                .UnregisterActivator(
                    new StoreEditor("ListSW", "List all registered profiling stopwatches.", BuilderCollection.FreeIcon))
                .UnregisterActivator(
                    new StoreEditor("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>",
                        ShowStopwatch))
                .UnregisterActivator(
                    new StoreEditor("ListC", "List all registered profiling counters.",
                        BitmapProvider.CloseAction))
                .UnregisterActivator(
                    new StoreEditor("ShowAllC", "Show all registered profiling counters.",
                        BitmapProvider.ExtractNetwork)));
        }

        /// <summary>
        /// Show the details of the named profiling stopwatch.
        /// </summary>
        private static void ShowStopwatch()
        {
            // Handler for ShowSW.
            BuilderCollection.CloneComponent(Singleton<AspectService>.Instance.QuoteView());
        }
    }
}
