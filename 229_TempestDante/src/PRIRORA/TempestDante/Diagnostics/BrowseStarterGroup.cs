/*
 * Builds the STArt console command, which starts the shared ServiceDiscoveryManager's browse timer
 * so that browsing repeats.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowseStarterGroup
    {
        #region commands
        internal CmdBase StartCommand()
        {
            return new Cmd("STArt", "Start a Service Discovery Browse loop", BrowseStartCmd);
        }
        #endregion     

        #region command handlers
        private void BrowseStartCmd()
        {
            // BrowseStopTimer, called by the STOp command, is the counterpart that ends this loop.
            ServiceDiscoveryManager.Instance.BrowseStartTimer();
        }
        #endregion
    }
}
