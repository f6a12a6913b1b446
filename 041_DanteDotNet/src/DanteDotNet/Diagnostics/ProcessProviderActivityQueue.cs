/*
 * Implements the RxFlows diagnostic command, which looks up the named device and asks it to trace
 * its RX flows; this command prints nothing itself.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class ProcessProviderActivityQueue : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        #region ICommand Members

        public override Cmd Cmd =>
            new Cmd("RxFlows", "Prints information about the RX flows to a device.", Execute,
                new[] {CommonDiagnostics.MandatoryDeviceNameArg});

        #endregion

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            // The null-conditional call skips the request when no existing device matches the
            // argument.
            device?.RequestTraceRxFlows();
        }
    }
}
