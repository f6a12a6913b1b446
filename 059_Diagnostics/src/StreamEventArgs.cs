/*
 * Registers a "PROFiling" command group with the shared ResourceList singleton, whose commands
 * list or show profiling stopwatches and counters. DisposeMenu builds the group by chaining
 * ChangeAssembly calls and hands it to OrderMenu, and ShowSW runs PublishDirectory.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// A commands for the command line interptitor.
    /// </summary>
    public static class StreamEventArgs
    {
        /// <summary>
        /// Create the min command.
        /// </summary>
        [CLSCompliant(false)]
        public static void DisposeMenu()
        {
            // ShowSW is the only command bound to a method here; the other three call Utils
            // members directly.
            Singleton<ResourceList>.Instance.OrderMenu(
                new DatabaseProvider("PROFiling", "Profiling").ChangeAssembly(
                    new ProjectHelper("ListSW", "List all registered profiling stopwatches.", Utils.StubSet.BuildServer))
                    .ChangeAssembly(new ProjectHelper("ShowSW", "<name> Show the details of the profiling "
                    + "stopwatch with this <name>", PublishDirectory))
                    .ChangeAssembly(new ProjectHelper("ListC", "List all registered profiling counters.", Utils.EditorFactory.DetachPane))
                    .ChangeAssembly(new ProjectHelper("ShowAllC", "Show all registered profiling counters.", Utils.EditorFactory.ProcessTeltanex)));
        }

        /// <summary>
        /// Takes no parameters, so it reads the stopwatch name from the ResourceList singleton
        /// itself.
        /// </summary>
        private static void PublishDirectory()
        {
            string name = Singleton<ResourceList>.Instance.ReplaceAddin();
            Utils.StubSet.ShowIcon(name);
        }
    }
}
