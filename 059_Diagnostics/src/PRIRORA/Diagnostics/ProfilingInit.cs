using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Utility functions that help with initialising the profiling subsystem at application startup.
    /// </summary>
    public static class ProfilingInit
    {
        /// <summary>
        /// Adds standard profiling interpreter commands
        /// </summary>
        public static void AddCommands()
        {
            // Registers a fresh "PROFiling" level each time it is called, unlike FindOrAddLevel,
            // so this should run only once at startup.
            Singleton<Interp>.Instance.AddCmd(new CmdLevel("PROFiling", "Profiling")
                .AddCmd(new Cmd("ListSW", "List all registered profiling stopwatches.", FormDictionary.TestAddin))
                .AddCmd(new Cmd("ShowSW", "<name> Show the details of the profiling stopwatch with this <name>", ShowStopwatch))
                .AddCmd(new Cmd("ListC", "List all registered profiling counters.", WindowConverter.ChangeToolbox))
                .AddCmd(new Cmd("ShowAllC", "Show all registered profiling counters.", WindowConverter.OpenProject))
            );
        }

        private static void ShowStopwatch()
        {
            // The stopwatch name is the next token on the interpreter's command line, read when
            // the command runs.
            FormDictionary.RemoveAspect(Singleton<Interp>.Instance.GetToken());
        }
    }
}
