/*
 * Builds the STOp console command, whose action stops the repeating browse timer on the
 * ServiceDiscoveryManager singleton.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowseStopTimerCmd
    {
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
