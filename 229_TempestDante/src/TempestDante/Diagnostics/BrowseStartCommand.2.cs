/*
 * Exposes the repeating service discovery browse loop as the "STArt" console command, whose
 * handler starts the browse timer on the shared ServiceDiscoveryManager instance.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.Diagnostics
{
    class BrowseStartCommand
    {
        public BrowseStartCommand()
        {
        }

        internal CmdBase CreateCmd()
        {
            return new Cmd("STArt", "Start a Service Discovery Browse loop", Execute);
        }

        void Execute()
        {
            // The STOp command stops this same timer on the same singleton.
            ServiceDiscoveryManager.Instance.BrowseStartTimer();
        }
    }
}
