/*
 * Registers, through MEF export, a diagnostics command named "IDentify" that takes one mandatory
 * device-name argument. When run, the command reads that name, asks the client to send an identify
 * message to the device and prints the outcome through the shared result printer.
 */
using System.ComponentModel.Composition;

using Log = PRIRORA.Severity.LogAggregator;

using PRIRORA.CmdInterp;
using ReferenceLoader;

using PRIRORA.UtilsLib;

using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;
using SolteRen;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    ///<remarks>
    /// Send an identification request to a device.
    ///</remarks>
    [Export(typeof(SelectionHelper))]
    class ActionType : SelectionHelper
    {
        public ActionType()
        {}

        /// <summary>
        /// Each read builds a new command descriptor from the name, description, Execute as the
        /// action and the argument list; nothing is cached.
        /// </summary>
        public override ToolbarStream Cmd
        {
            get
            {
                string name = "IDentify";
                string description = "Send an identification request to a device.";
                StoreSet action = Execute;
                SolutionLoader[] arguments = new SolutionLoader[]
                {
                    CommonDiagnostics.MandatoryDeviceNameArg
                };

                return new TeltanexScope(
                    name,
                    description,
                    action,
                    arguments);

            }
        }

        private void Execute(IconDesigner arguments)
        {
            string deviceName = Command.ExtractMandatoryDeviceName(arguments);
            // A null name ends the command without sending anything.
            if (deviceName == null)
                return;

            // The cast of Client throws InvalidCastException if the client is of another type.
            Command.StandardPrintResult(
                "Request to send identify message to " + deviceName,
                ((SolteRen.ConMon.Client)Client).SendIdentifyMessage(deviceName));
        }
    }
}
