/*
 * Builds the STOp console command, which stops the browse timer that STArt started on the shared
 * ServiceDiscoveryManager.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowseStopperGroup
    {
        #region commands
        public CmdBase StartCommand()
        {
            return new Cmd("STOp", "Stop a Service Discovery Browse loop", BrowseStopCmd);
        }
        #endregion     

        #region command handlers
        private void BrowseStopCmd()
        {
            // This undoes the BrowseStartTimer call made by the STArt command's handler.
            ServiceDiscoveryManager.Instance.BrowseStopTimer();
        }
        #endregion
    }
}
