/*
 * Prints information about the RX flows of a named existing device by asking that device to trace
 * them.
 */
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command that, when executed, displays information about a device's RX flows.
    /// </summary>
    internal sealed class DeviceInvokerDriveConverter : Command
    {
        #region Constructors

        public DeviceInvokerDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        /// <summary>
        /// The device name argument is the shared one from CommonDiagnostics, so its name and help
        /// text are defined there.
        /// </summary>
        public override Cmd Cmd =>
            new Cmd("RxFlows",
                    "Prints information about the RX flows to a device.",
                    Execute,

                    CommonDiagnostics.MandatoryDeviceNameArg);

        #endregion

        #region Instance Methods

        void Execute(UserArgumentValues args)
        {
            // When GetExistingDeviceFromArg returns null, no trace is requested and this method
            // prints nothing further.
            GetExistingDeviceFromArg(args)?.
                RequestTraceRxFlows();
        }

        #endregion
    }
}
