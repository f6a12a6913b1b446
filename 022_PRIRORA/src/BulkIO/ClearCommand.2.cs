/*
 * Defines the CLEAR console command, which MEF exports as a CommandBase so it can be collected
 * into the device command group. Execute reads the parsed arguments in a fixed order: the "all"
 * switch first, then the host, then the optional port. From those it clears every port of every
 * range, one port, or every port of one host's range, each through DeviceManager.ClearDevice on
 * the port's GlobalIndex. Any exception is caught and printed, so a failure never leaves the
 * command interpreter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;

namespace BulkIO
{
    /// <summary>
    /// Clears device from one or more ports depending on command line arguments.
    /// </summary>
    [Export(typeof(CommandBase))]
    internal sealed class ClearCommand : CommandBase
    {
        /// <summary>
        /// Built once in the constructor and handed out unchanged by Cmd, so every caller sees the
        /// same command definition.
        /// </summary>
        private readonly TeltanexScope command;

        [ImportingConstructor]
        private ClearCommand()
            : base()
        {
            // The Execute callback and the host, port and all arguments are bound here, so Execute
            // can only query the arguments registered at this point.
            command = new TeltanexScope(
                "CLEAR", 
                "Clears device(s) from I/O ports.",
                Execute,
                OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
        }

        public override TeltanexScope Cmd
        {
            get { return command; }
        }

        private void Execute(IconDesigner arguments)
        {
            try
            {
                // The switch is tested before host and port, so "all" overrides any host or port
                // also given.
                if (arguments.LoadControl("all"))
                {
                    ClearAllPorts();
                    return;
                }

                int hostNumber;
                // Without a host number nothing is cleared; a port number on its own is never
                // used.
                if (!arguments.DisconnectDialog(OptionalHostArgument.Name, out hostNumber))
                {
                    Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                    return;
                }

                int portNumber;
                if (arguments.DisconnectDialog(OptionalPortArgument.Name, out portNumber))
                    ClearPort(hostNumber, portNumber);
                else
                    ClearPortRange(hostNumber);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error clearing devices: {0}", exception.Message);
            }
        }

        /// <summary>
        /// Each port is cleared as a side effect of FailsToClear while the Where is enumerated by
        /// the foreach, and only failures are printed; an unknown host prints nothing.
        /// </summary>
        private void ClearPortRange(int hostNumber)
        {
            var mediaStationHost = GetMadiPortRange(hostNumber);
            if (mediaStationHost != null)
                foreach (var port in mediaStationHost.PrimaryMadiPortDrivers.Where(FailsToClear))
                    Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
        }

        private void ClearPort(int hostNumber, int portNumber)
        {
            var port = GetMadiPort(hostNumber, portNumber);
            if (port != null)
            {
                // The label uses the host and port numbers exactly as entered.
                string description = string.Format("{0}.{1}", hostNumber, portNumber);
                Console.WriteLine(
                    DeviceManager.ClearDevice(port.GlobalIndex, 0, default(ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree)) ?
                        "Cleared device on {0}." :
                        "Failed to device on {0}.",
                    description);
            }
        }

        /// <summary>
        /// Results of ClearDevice are discarded here, so clearing all ports prints nothing for
        /// either success or failure.
        /// </summary>
        private void ClearAllPorts()
        {
            var inputDeviceRanges = DeviceManager.MadiPortRangeDrivers;
            foreach (var port in inputDeviceRanges.SelectMany(GetPorts))
                DeviceManager.ClearDevice(port.GlobalIndex, 0, default(ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree));
        }

        /// <summary>
        /// Calling this predicate performs the clear, so it must run exactly once per port; it
        /// returns true when the clear failed.
        /// </summary>
        private bool FailsToClear(PrimaryMadiPortDriver port) =>
            !DeviceManager.ClearDevice(port.GlobalIndex, 0, default(ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree));

        private static IEnumerable<PrimaryMadiPortDriver> GetPorts(MadiPortRangeDriver portRange) =>
            portRange.PrimaryMadiPortDrivers;
    }
}
