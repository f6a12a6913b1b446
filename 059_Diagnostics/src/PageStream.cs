/*
 * Adds a "PROFiling" command group to the command collection, with commands that list and show
 * stopwatches through ControlInfo and list and show counters through TeltanexManager. None of
 * these commands exists until LoadCommand has been called.
 */
namespace PRIRORA.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;

    public static class PageStream
    {
        public static void LoadCommand()
        {
            Singleton<DeploymentCollection>.Instance.ReplaceToolbox(
                new TreeNodeInfo("PROFiling", "Profiling").OrderAspect(
                    new PaneEventArgs("ListSW", "List all registered profiling stopwatches.", ControlInfo.CleanStore))
                    .OrderAspect(
                        new PaneEventArgs(
                            "ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", ShowStopwatch))
                    .OrderAspect(
                        new PaneEventArgs("ListC", "List all registered profiling counters.", TeltanexManager.UpdateDirectory))
                    .OrderAspect(
                        new PaneEventArgs(
                            "ShowAllC", "Show all registered profiling counters.", TeltanexManager.AddOutline)));
        }

        private static void ShowStopwatch()
        {
            // The value from JoinAspect on the command collection goes straight to
            // ControlInfo.RegisterEmulator.
            ControlInfo.RegisterEmulator(Singleton<DeploymentCollection>.Instance.JoinAspect());
        }
    }
}
