/*
 * Builds the INVoke console command, whose handler asks the shared ServiceDiscoveryManager
 * instance to run a browse.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowseInvokerGroup
    {
        #region commands
        internal CmdBase StartCommand()
        {
            // A new Cmd is built on each call; the handler is bound as a method group and runs
            // only when the command is invoked.
            return new Cmd("INVoke", "Request a Service Discovery Browse", BrowseInvokeCmd);
        }
        #endregion     

        #region command handlers
        private void BrowseInvokeCmd()
        {
            ServiceDiscoveryManager.Instance.BrowseInvoke();
        }
        #endregion
    }
}
