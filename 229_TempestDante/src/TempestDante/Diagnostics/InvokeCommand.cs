/*
 * Wraps a single, immediate service discovery browse request on the shared ServiceDiscoveryManager
 * instance in a console command named "INVoke".
 */
using PRIRORA.TempestDante;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class InvokeCommand
    {
        public InvokeCommand()
        {
        }

        internal CmdBase GetCommand()
        {
            return new Cmd("INVoke", "Request a Service Discovery Browse", Execute);
        }

        private void Execute()
        {
            ServiceDiscoveryManager.Instance.BrowseInvoke();
        }
    }
}
