/*
 * Provides the INVoke command, which asks the shared ServiceDiscoveryManager for a single browse
 * by calling BrowseInvoke.
 */
namespace PRIRORA.TempestDante.Diagnostics {
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante;

internal class BrowseInvokeCommand
{
    internal CmdBase CreateCommand() {
        return new Cmd("INVoke", "Request a Service Discovery Browse", Execute);
    }

    private void Execute()
    {
        ServiceDiscoveryManager.Instance.BrowseInvoke();
    }
}
}
