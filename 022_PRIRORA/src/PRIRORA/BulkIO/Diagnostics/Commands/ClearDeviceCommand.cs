/*
 * Implements the diagnostic CLEAR command, which removes devices from I/O ports selected by the
 * "all" switch, by a host number alone, or by a host and port number. Execute checks the arguments
 * and sends control to one of three helpers. Each helper calls DeviceManager.ClearDevice with the
 * port's GlobalIndex, 0 and the Force removal policy. The single-port path reports the result, the
 * range path reports only failures, and the all path prints nothing per port. Any exception raised
 * along the way is caught in Execute and printed instead of propagating.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.Diagnostics.Commands
{
    [Export(typeof(CommandBase))]
    internal sealed class ClearDeviceCommand : CommandBase
    {
        /// <summary>
        /// Built once in the constructor and returned by the Cmd property, so the interpreter
        /// always sees the same command object and argument list.
        /// </summary>
        private readonly Cmd cmd;

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        private ClearDeviceCommand()
        {
            cmd = new Cmd("CLEAR", "Clears device(s) from I/O ports.", Execute, OptionalHostArgument, 
                          OptionalPortArgument, SwitchAllArgument);
        }

        #region CommandBase members

        public override Cmd Cmd { get { return cmd; } }

        #endregion

        private void Execute(UserArgumentValues argumentValues)
        {
            try
            {
                // The "all" switch wins even when a host or port number is also given.
                if(argumentValues.ArgumentIsPresent("all"))
                {
                    ExecuteClearingAll();
                    return;
                }

                int rangeNumber;
                // The host number is required unless "all" was used; without it, no device is
                // cleared.
                if(!argumentValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out rangeNumber))
                {
                    Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                    return;
                }

                int portNumber;
                // The port number is optional: with it one port is cleared, without it every
                // primary port of the host's range.
                if(argumentValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
                    ExecuteForSinglePort(rangeNumber, portNumber);
                else
                    ExecuteForPortRange(rangeNumber);
            }
            catch(Exception e)
            {
                Console.WriteLine("Encountered an error clearing devices: {0}", e.Message);
            }
        }

        /// <summary>
        /// Clears every primary port in the range and prints a line only for ports whose clear
        /// failed.
        /// </summary>
        private void ExecuteForPortRange(int rangeNumber)
        {
            MadiPortRangeDriver madiRange = GetMadiPortRange(rangeNumber);
            // A missing range ends the command without any output from this method.
            if(madiRange == null)
                return;

            // The clearing happens inside the Where predicate as the sequence is enumerated, so
            // the loop body runs only for ports where ClearDevice returned false.
            foreach(
                PrimaryMadiPortDriver port in madiRange.PrimaryMadiPortDrivers.Where(ClearOnHostingPort))
            {
                Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
            }
        }

        private void ExecuteForSinglePort(int rangeNumber, int portNumber)
        {
            var port = GetMadiPort(rangeNumber, portNumber);
            if(port == null)
                return;

            // The label uses the numbers as typed, for example host 2 and port 5 give "2.5".
            string name = ($"{rangeNumber}.{portNumber}");

            Console.WriteLine(
                DeviceManager.ClearDevice(port.GlobalIndex, 0, DeviceCollection.RemovalPolicy.Force)
                    ? "Cleared device on {0}."
                    : "Failed to device on {0}.", name);
        }

        /// <summary>
        /// Clears every primary port of every range, and the ClearDevice results are not reported.
        /// </summary>
        private void ExecuteClearingAll()
        {
            //order doesn't matter here
            foreach(var port in DeviceManager.MadiPortRangeDrivers.SelectMany(i => i.PrimaryMadiPortDrivers))
            {
                DeviceManager.ClearDevice(port.GlobalIndex, 0, DeviceCollection.RemovalPolicy.Force);
            }
        }

        /// <summary>
        /// Does the clear as a side effect and returns true on failure, so it can serve as a
        /// failure filter in Where.
        /// </summary>
        private bool ClearOnHostingPort(PrimaryMadiPortDriver port)
        {
            return !DeviceManager.ClearDevice(port.GlobalIndex, 0, DeviceCollection.RemovalPolicy.Force);
        }
    }
}
