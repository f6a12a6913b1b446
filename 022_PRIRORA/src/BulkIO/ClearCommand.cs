/*
 * Parses the CLEAR console command and clears devices at one of three scopes: every port of every
 * range, all ports of one host, or a single host.port pair. Execute decides the scope from the
 * arguments and dispatches to ClearAll, ClearHost or ClearPort. Host and port lookups and their
 * error messages come from the CommandBase helpers. Each clear goes through
 * DeviceManager.ClearDevice, using the port's global index.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;

using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace BulkIO
{
    /// <summary>
    /// MEF discovers the command through this export, so the command interpreter can pick it up as
    /// a CommandBase without any direct reference.
    /// </summary>
    [Export(typeof(CommandBase))]
    internal sealed class ClearCommand : CommandBase
    {
        private readonly Cmd cmd;

        [ImportingConstructor]
        private ClearCommand()
        {
            cmd = new Cmd("CLEAR", "Clears device(s) from I/O ports.", Execute,
                OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
        }

        public override Cmd Cmd { get { return cmd; } }

        /// <summary>
        /// The checks run in a fixed order: the "all" switch wins even if a host or port is given,
        /// a host number is required otherwise, and a port number only narrows a host clear to one
        /// port. Any exception is reduced to its message on the console.
        /// </summary>
        private void Execute(UserArgumentValues arguments)
        {
            try
            {
                if (arguments.ArgumentIsPresent("all"))
                {
                    ClearAll();
                    return;
                }
                int hostNumber;
                if (!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out hostNumber))
                {
                    Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                    return;
                }
                int portNumber;
                if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
                {
                    ClearPort(hostNumber, portNumber);
                    return;
                }
                ClearHost(hostNumber);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error clearing devices: {0}", e.Message);
            }
        }

        private void ClearHost(int hostNumber)
        {
            MadiPortRangeDriver portDriver = GetMadiPortRange(hostNumber);
            if (portDriver != null)
            {
                // Where is lazy, so the ports are actually cleared while the foreach below
                // enumerates them, and only the failures are yielded.
                var failedPorts = portDriver.PrimaryMadiPortDrivers.Where(FailsToClear);

                foreach (PrimaryMadiPortDriver port in failedPorts)
                    Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
            }
        }

        private void ClearPort(int hostNumber, int portNumber)
        {
            var madiPort = GetMadiPort(hostNumber, portNumber);
            if (madiPort != null)
            {
                string portName = string.Format("{0}.{1}", hostNumber, portNumber);
                // The ClearDevice result picks the success or failure text, and portName fills the
                // placeholder in either case, e.g. "2.3".
                Console.WriteLine(DeviceManager.ClearDevice(madiPort.GlobalIndex) ?
                    "Cleared device on {0}." : "Failed to device on {0}.", portName);
            }
        }

        private void ClearAll()
        {
            // Flattens every range's primary ports and clears each one; individual results are
            // discarded, so failures are not reported here.
            foreach (PrimaryMadiPortDriver port in DeviceManager.MadiPortRangeDrivers.SelectMany(range => range.PrimaryMadiPortDrivers))
                DeviceManager.ClearDevice(port.GlobalIndex);
        }

        private bool FailsToClear(PrimaryMadiPortDriver port)
        {
            return !DeviceManager.ClearDevice(port.GlobalIndex);
        }
    }
}
