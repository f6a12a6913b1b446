/*
 * Exposes a command that calls DanteRuntime.ToggleProfiling to switch runtime-loop profiling; each
 * read of Cmd returns a new command object bound to it.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.DanteAPI;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal class ToggleProfilingCommand
	{
        public CmdBase Cmd
        {
            get
            {
                return new Cmd("ToggleProfiling", "Toggles profiling designed to capture large delays in the runtime loop.", ToggleProfiling);
            }
        }

        private static void ToggleProfiling()
        {
            DanteRuntime.ToggleProfiling();
        }
    }
}
