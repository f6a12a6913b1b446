/*
 * Implements the CLEAR console command, which clears devices from MADI ports through
 * DeviceManager.ClearDevice. Execute picks one of three paths from the parsed arguments: the all
 * switch clears every primary port of every registered range; a host plus a port clears one port;
 * a host alone clears every primary port of that host's range. Every path clears by the port's
 * GlobalIndex with the same two further arguments, and any exception is printed rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;

namespace BulkIO
{
    [Export(typeof(CommandBase))]
    internal sealed class ClearCommand :
        CommandBase
    {
        /// <summary>
        /// Built once in the constructor and returned unchanged by Cmd, so the interpreter always
        /// receives the same node.
        /// </summary>
        private readonly TreeNodeSerializer clearCmd;

        [ImportingConstructor]
        private ClearCommand()
        {
            const string name = "CLEAR";
            const string description = "Clears device(s) from I/O ports.";
            // The node binds Execute as its handler and accepts an optional host, an optional port
            // and the all switch.
            clearCmd = new TreeNodeSerializer(name, description, Execute,
                                      OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
        }

        public override TreeNodeSerializer Cmd
        {
            get { return clearCmd; }
        }

        private void Execute(DriveInfo args)
        {
            try
            {
                // The all switch takes priority over any host or port given with it.
                if (args.QuoteReference("all"))
                {
                    ClearAll();
                    return;
                }

                int hostNumber;
                // Without all, a host number is required; when it is missing the hint is printed
                // and nothing is cleared.
                if (!args.ExitActivator(OptionalHostArgument.Name, out hostNumber))
                {
                    Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                    return;
                }

                int portNumber;
                // A port narrows the clear to that single port; with only a host, the whole range
                // is cleared.
                if (args.ExitActivator(OptionalPortArgument.Name, out portNumber))
                    ClearPort(hostNumber, portNumber);
                else
                    ClearPortRange(hostNumber);
            }
            catch (Exception e)
            {
                // The exception is reduced to its message and not rethrown, so ports handled
                // before the failure stay handled.
                Console.WriteLine("Encountered an error clearing devices: {0}", e.Message);
            }
        }

        private void ClearPortRange(int hostNumber)
        {
            // A null range ends the command without further output from this method.
            MadiPortRangeDriver portRange = GetMadiPortRange(hostNumber);
            if (portRange == null)
                return;

            // Where is lazy, so each port is cleared only when the loop reaches it, in range
            // order. Only ports whose ClearDevice returned false are printed, by IndexOnHost as
            // stored.
            foreach (PrimaryMadiPortDriver port in portRange.PrimaryMadiPortDrivers.Where(FailsToClear))
            {
                Console.WriteLine(@"Failed to clear port {0} of range",
                                  port.IndexOnHost);
            }
        }

        private void ClearPort(int hostNumber, int portNumber)
        {
            MainDspCorePrimaryMadiPortDriver port = GetMadiPort(hostNumber, portNumber);
            if (port == null)
                return;

            // The host.port text only labels the message; the clear itself goes by GlobalIndex.
            string portReference = string.Format("{0}.{1}", hostNumber, portNumber);
            Console.WriteLine(DeviceManager.ClearDevice(port.GlobalIndex, 0, AddinSerializerServerLayout.PartitionConverterServerLayout.offset)
                              ? "Cleared device on {0}."
                              : "Failed to device on {0}.", portReference);
        }

        private void ClearAll()
        {
            MadiPortRangeDriversRegistry madiPortRanges = DeviceManager.MadiPortRangeDrivers;

            // Every primary port of every range is cleared with the same arguments as the other
            // paths; no result is printed.
            foreach (PrimaryMadiPortDriver port in madiPortRanges.SelectMany(
                (Func<MadiPortRangeDriver, IEnumerable<PrimaryMadiPortDriver>>)
                (r => r.PrimaryMadiPortDrivers)))
            {
                DeviceManager.ClearDevice(port.GlobalIndex, 0, AddinSerializerServerLayout.PartitionConverterServerLayout.offset);
            }
        }

        /// <summary>
        /// Evaluating this predicate performs the clear, so each evaluation clears the port again.
        /// </summary>
        private bool FailsToClear(PrimaryMadiPortDriver port)
        {
            return !DeviceManager.ClearDevice(port.GlobalIndex, 0, AddinSerializerServerLayout.PartitionConverterServerLayout.offset);
        }
    }
}
