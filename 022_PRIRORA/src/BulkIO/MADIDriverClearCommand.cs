/*
 * Implements the CLEAR command, which clears devices from MADI ports either everywhere, across one
 * host's port range, or on a single port. Execute reads the parsed arguments and picks one of
 * three helpers. Each helper resolves ports through lookups inherited from CommandBase and calls
 * DeviceManager.ClearDevice with the port's global index. Any exception from parsing or clearing
 * is caught and printed to the console rather than passed to the interpreter.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.IODevice;

namespace BulkIO
{
    [Export(typeof(CommandBase))]
    internal sealed class MadiDriverClearCommand : CommandBase
    {
        private readonly Cmd cmd;

        [ImportingConstructor]
        private MadiDriverClearCommand()
        {
            cmd = new Cmd("CLEAR", "Clears device(s) from I/O ports.", Execute,
                OptionalHostArgument,
                OptionalPortArgument,
                SwitchAllArgument);
        }

        public override Cmd Cmd { get { return cmd; } }

        private void Execute(UserArgumentValues arguments)
        {
            try
            {
                // The "all" switch is checked first, so any host or port given with it is ignored.
                if (arguments.ArgumentIsPresent("all"))
                {
                    ClearAll();
                    return;
                }

                int hostIndex;
                if (!arguments.GetInt32ValueForArgument(OptionalHostArgument.Name, out hostIndex))
                {
                    System.Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                    return;
                }

                int portIndex;
                // With a host but no port the whole range is cleared; a port narrows the clear to
                // that one port.
                if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portIndex))
                {
                    ClearPort(hostIndex, portIndex);
                }
                else
                {
                    ClearRange(hostIndex);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Encountered an error clearing devices: {0}", ex.Message);
            }
        }

        private void ClearRange(int hostIndex)
        {
            // A null lookup result means the host has no range, and this method then prints
            // nothing.
            var hostMadiPortRange = GetMadiPortRange(hostIndex);
            if (hostMadiPortRange != null)
            {
                // Clearing happens inside FailsToClear while the Where is enumerated, so each port
                // is cleared once and only the failures are printed.
                foreach (var port in hostMadiPortRange.PrimaryMadiPortDrivers.Where(FailsToClear))
                {
                    System.Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
                }
            }
        }

        private void ClearPort(int hostIndex, int hostPortIndex)
        {
            var hostMadiPort = GetMadiPort(hostIndex, hostPortIndex); 
            if (hostMadiPort != null)
            {
                // The location echoes the indexes exactly as the user typed them.
                var location = string.Format("{0}.{1}", hostIndex, hostPortIndex);
                System.Console.WriteLine(DeviceManager.ClearDevice(hostMadiPort.GlobalIndex) ? "Cleared device on {0}." : "Failed to device on {0}.", location);
            }
        }

        private void ClearAll()
        {
            // Unlike the other paths, failures here are not reported because ClearDevice's result
            // is discarded.
            var ports = DeviceManager.MadiPortRangeDrivers.SelectMany(range => range.PrimaryMadiPortDrivers);
            foreach (var port in ports)
            {
                DeviceManager.ClearDevice(port.GlobalIndex);
            }
        }

        private bool FailsToClear(PrimaryMadiPortDriver port)
        {
            return !DeviceManager.ClearDevice(port.GlobalIndex);
        }
    }
}
