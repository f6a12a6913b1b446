/*
 * Handles the RxFlows console command. It resolves an existing routing device from the device-name
 * argument and asks it to trace its RX flows, printing nothing itself.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RxFlowsCommand : Command
    {
        public RxFlowsCommand() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "RxFlows", "Prints information about the RX flows to a device.",
                    HandleCommand, CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            // A null device ends the command with no trace requested.
            var device = GetExistingDeviceFromArg(args);
            if (device == null)
            {
                return;
            }

            device.RequestTraceRxFlows();
        }
    }
}
