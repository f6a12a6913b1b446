/*
 * Wraps a one-shot service discovery browse request in a console command named INVoke, run through
 * the shared ServiceDiscoveryManager instance.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante.Diagnostics
{
    internal class BrowseInvokeCmd
    {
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
