/*
 * Provides the "STOp" console command, which calls BrowseStopTimer on the shared
 * ServiceDiscoveryManager to end the browse loop that "STArt" begins.
 */
using PRIRORA.TempestDante;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class StopCommand
    {
        public StopCommand()
        {
        }

        public CmdBase GetCommand()
        {
            return new Cmd("STOp", "Stop a Service Discovery Browse loop", Execute);
        }

        private void Execute()
        {
            ServiceDiscoveryManager.Instance.BrowseStopTimer();
        }
    }
}
