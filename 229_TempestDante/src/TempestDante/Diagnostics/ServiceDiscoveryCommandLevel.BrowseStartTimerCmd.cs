/*
 * Builds the STArt console command, whose action starts the repeating browse timer on the
 * ServiceDiscoveryManager singleton.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowseStartTimerCmd
    {
        internal CmdBase CreateCmd()
        {
            return new Cmd("STArt", "Start a Service Discovery Browse loop", Execute);
        }

        private void Execute()
        {
            ServiceDiscoveryManager.Instance.BrowseStartTimer();
        }
    }
}
