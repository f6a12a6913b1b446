/*
 * Wraps a one-shot service discovery browse request as the "INVoke" console command, whose handler
 * calls straight into the shared ServiceDiscoveryManager instance.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Diagnostics
{
    class BrowseInvokeCommand
    {
        public BrowseInvokeCommand()
        {
        }

        internal CmdBase CreateCmd()
        {
            return new Cmd("INVoke", "Request a Service Discovery Browse", Execute);
        }

        void Execute()
        {
            // Goes through the singleton, so this command keeps no state of its own and each run
            // issues one browse.
            ServiceDiscoveryManager.Instance.BrowseInvoke();
        }
    }
}
