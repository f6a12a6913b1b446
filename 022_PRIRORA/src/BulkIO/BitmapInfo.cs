/*
 * Defines the CLEAR console command, which clears devices from MADI ports at one of three scopes
 * chosen from its arguments. With the all switch it clears every primary port of every port range.
 * With a host and a port it clears one port, and with a host alone it clears every primary port of
 * that host's range. Each path calls DeviceManager.ClearDevice with a port's global index. The
 * range and single-port paths report failures on the console, while the all path ignores the
 * results.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using System;

#endregion

namespace BulkIO
{
    /// <summary>
    /// Console command used to clear a device from a specified MADI port or a sequence of MADI ports on the same server.
    /// </summary>
    [Export(typeof(CommandBase))]
    internal sealed class BitmapInfo : CommandBase
    {
        #region Fields

        private readonly Cmd _cmd;

        #endregion

        #region Construction

        [ImportingConstructor]
        private BitmapInfo() : base()
        {
            // The command routes its parsed arguments to RebuildServer. Host, port and all are
            // declared optional, so the handler itself enforces which combinations are valid.
            _cmd = new Cmd("CLEAR",
                           "Clears device(s) from I/O ports.",
                           RebuildServer,
                           OptionalHostArgument,
                           OptionalPortArgument,
                           SwitchAllArgument);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Accessor for the full command instance.
        /// </summary>
        public override Cmd Cmd
        {
            get { return _cmd; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the command.
        /// </summary>
        private void RebuildServer(UserArgumentValues argValues)
        {
            try
            {
                // The all switch takes priority, and any host or port value given with it is
                // ignored.
                if (argValues.ArgumentIsPresent("all"))
                {
                    // Clear all ports of all servers.
                    AllocateBookmark();
                    return;
                }

                int host;
                // Without all, a host is required, and a missing host ends the command with a
                // message and clears nothing.
                if (!argValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out host))
                {
                    Console.WriteLine("You must specify a host number or use the \"all\" argument.");
                    return;
                }

                int port;
                // A port given with the host narrows the scope to one port, so host 2 port 5
                // clears only that port. Without a port, the whole range of host 2 is cleared.
                if (argValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out port))
                {
                    // Clear a single port.
                    SelectDockingPane(host, port);
                }
                else
                {
                    // Clear entire MADI port range.
                    CheckDatabase(host);
                }
            }
            catch (Exception e)
            {
                // Only the exception message is printed, and the exception does not leave the
                // command.
                Console.WriteLine("Encountered an error clearing devices: {0}", e.Message);
            }
        }

        private void CheckDatabase(int host)
        {
            var portRange = GetMadiPortRange(host);
            // A null range means no range matched the host number, so nothing is cleared.
            if (portRange == null)
            {
                return;
            }

            // Where is lazy, so clearing happens only as the foreach below enumerates.
            // DisconnectBitmap clears each port and keeps it only when clearing failed.
            var ports = portRange.PrimaryMadiPortDrivers.Where(DisconnectBitmap);

            foreach (var port in ports)
            {
                Console.WriteLine("Failed to clear port {0} of range", port.IndexOnHost);
            }
        }

        private void SelectDockingPane(int host, int port)
        {
            var madiPort = GetMadiPort(host, port);
            if (madiPort == null)
            {
                return;
            }

            // The label echoes the numbers as the user typed them, so host 2 port 5 shows as 2.5.
            string identity = string.Format("{0}.{1}", host, port);

            // The Boolean result of ClearDevice picks the message template, which is then filled
            // with the label.
            Console.WriteLine(DeviceManager.ClearDevice(madiPort.GlobalIndex)
                                  ? "Cleared device on {0}."
                                  : "Failed to device on {0}.", identity);
        }

        private void AllocateBookmark()
        {
            foreach (var port in DeviceManager.MadiPortRangeDrivers
                                              .SelectMany(r => r.PrimaryMadiPortDrivers))
            {
                // The result of ClearDevice is discarded, so this path prints nothing per port.
                DeviceManager.ClearDevice(port.GlobalIndex);
            }
        }

        private bool DisconnectBitmap(PrimaryMadiPortDriver port)
        {
            // The result is negated so that a failed clear returns true, which makes this method a
            // filter that selects the ports that failed.
            return !DeviceManager.ClearDevice(port.GlobalIndex);
        }

        #endregion
    }
}
