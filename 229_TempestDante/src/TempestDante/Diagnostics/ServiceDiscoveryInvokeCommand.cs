/*
 * Exposes a console command whose handler asks the shared ServiceDiscoveryManager instance for one
 * browse through BrowseInvoke. CreateCmd binds the command's name and help text to Execute.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;
namespace PRIRORA.TempestDante.Diagnostics
{
    internal class ServiceDiscoveryInvokeCommand
    {
        public ServiceDiscoveryInvokeCommand()
        {
        }

        internal CmdBase CreateCmd()
        {
            return new Cmd("INVoke", "Request a Service Discovery Browse", Execute);
        }

        private void Execute()
        {
            ServiceDiscoveryManager.Instance.BrowseInvoke();
        }
    }
}
