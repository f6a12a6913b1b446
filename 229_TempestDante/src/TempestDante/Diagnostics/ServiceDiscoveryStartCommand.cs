/*
 * Exposes a console command whose handler calls BrowseStartTimer on the shared
 * ServiceDiscoveryManager instance. ServiceDiscoveryStopCommand calls BrowseStopTimer on that same
 * instance.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;
namespace PRIRORA.TempestDante.Diagnostics
{
    internal class ServiceDiscoveryStartCommand
    {
        public ServiceDiscoveryStartCommand()
        {
        }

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
