/*
 * Exposes stopping the service discovery browse loop as the "STOp" console command, whose handler
 * stops the browse timer on the shared ServiceDiscoveryManager instance.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.Diagnostics
{
    class BrowseStopCommand
    {
        public BrowseStopCommand()
        {
        }

        public CmdBase CreateCmd()
        {
            return new Cmd("STOp", "Stop a Service Discovery Browse loop", Execute);
        }

        void Execute()
        {
            // Halts the timer that STArt starts on this same singleton.
            ServiceDiscoveryManager.Instance.BrowseStopTimer();
        }
    }
}
