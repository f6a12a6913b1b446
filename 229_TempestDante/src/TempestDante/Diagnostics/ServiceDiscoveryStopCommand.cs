/*
 * Exposes a console command whose handler calls BrowseStopTimer on the shared
 * ServiceDiscoveryManager instance. It is the counterpart of the start command, which calls
 * BrowseStartTimer.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;
namespace PRIRORA.TempestDante.Diagnostics
{
    internal class ServiceDiscoveryStopCommand
    {
        public ServiceDiscoveryStopCommand()
        {

        }

        public CmdBase CreateCmd()
        {
            return new Cmd("STOp", "Stop a Service Discovery Browse loop", Execute);
        }

        private void Execute()
        {
            ServiceDiscoveryManager.Instance.BrowseStopTimer();
        }
    }
}
