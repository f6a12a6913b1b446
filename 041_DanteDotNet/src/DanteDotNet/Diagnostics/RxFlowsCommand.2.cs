/*
 * Console command that asks an already known routing device to trace its RX flows. When the device
 * cannot be resolved from the argument, the null-conditional call requests nothing.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class RxFlowsCommand : Command
    {
        public override Cmd Cmd => new Cmd("RxFlows", "Prints information about the RX flows to a device.",   Execute,              CommonDiagnostics.MandatoryDeviceNameArg);


        private void Execute(UserArgumentValues args)
        {
            RoutingDevice? device = GetExistingDeviceFromArg(args);
            device?.RequestTraceRxFlows();
        }
    }
}
