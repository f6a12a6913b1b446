/*
 * Provides INVoke, STArt and STOp commands, each forwarding to the ServiceDiscoveryManager
 * singleton to request one browse or to start or stop a browse loop. None of the classes holds
 * state; each only binds its private Execute to a Cmd, so the manager's Instance is all they
 * share.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowseInvokeCommand
    {
        public BrowseInvokeCommand() { }

        internal CmdBase CreateCmd()
        {
            return new Cmd("INVoke", "Request a Service Discovery Browse", Execute);
        }

        private void Execute()
        {
            ServiceDiscoveryManager.Instance.BrowseInvoke();
        }
    }

    internal class BrowseStartCommand
    {
        public BrowseStartCommand() { }

        internal CmdBase CreateCmd()
        {
            return new Cmd("STArt", "Start a Service Discovery Browse loop", Execute);
        }

        private void Execute()
        {
            // STOp acts on this same Instance, so it stops the loop that STArt started.
            ServiceDiscoveryManager.Instance.BrowseStartTimer();
        }
    }

    internal class BrowseStopCommand
    {
        public BrowseStopCommand() { }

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
