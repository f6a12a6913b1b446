/*
 * Registers a profiling command group with the shared DiskOptions instance. BatchBuildMenu builds
 * an AssemblyInfo named "PROFiling" and chains four Edit calls, each adding a named command with
 * help text and an OutlineInfo action. It then passes the result to RebuildOptions. The actions
 * forward to Config or OptionsSettings; only ShowSW reads a value first, through LoadDrive.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Static class with functions for monitoring profiling.
    /// </summary>
    public static class PartitionInvoker
    {
        public static void BatchBuildMenu()
        {
            Singleton<DiskOptions>.Instance.RebuildOptions(
                new AssemblyInfo("PROFiling", "Profiling").Edit(
                    new EditorAttribute(
                        "ListSW",
                        "List all registered profiling stopwatches.",
                        new OutlineInfo(() => { Config.DisposeToolbar(); })
                    )
                ).Edit(
                    new EditorAttribute(
                        "ShowSW",
                        "<name> Show the details of the profiling stopwatch with this <name>",
                        new OutlineInfo(() =>
                        {
                            // This is read when the command runs, not when the menu is built. The
                            // help text calls it <name>, and it goes unchanged to
                            // Config.IncreaseCondition.
                            var path = Singleton<DiskOptions>.Instance.LoadDrive();
                            Config.IncreaseCondition(path);
                        })
                    )
                ).Edit(
                    new EditorAttribute(
                        "ListC",
                        "List all registered profiling counters.",
                        new OutlineInfo(() => { OptionsSettings.ResolveActivator(); })
                    )
                ).Edit(
                    new EditorAttribute(
                        "ShowAllC",
                        "Show all registered profiling counters.",
                        new OutlineInfo(() => { OptionsSettings.ExitProject(); })
                    )
                )
            );
        }
    }
}
