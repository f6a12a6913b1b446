/*
 * Defines RxFlows, which resolves the named device and asks it to trace its RX flows. The command
 * itself writes nothing to the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Outputs RX flow information to the console.
    /// </summary>
    internal sealed class RxFlowsCommand : Command
    {
        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("RxFlows", "Prints information about the RX flows to a device.", Execute,
                    CommonDiagnostics.MandatoryDeviceNameArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            // When the device cannot be resolved, the null-conditional call does nothing and the
            // command ends silently.
            device?.RequestTraceRxFlows();
        }
    }
}
