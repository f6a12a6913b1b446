/*
 * Defines the FORCE console command, which asks DeviceManager.ForceDevice to instantiate a driver
 * of a named device type on MADI ports. The mandatory deviceType is checked first. The scope is
 * then chosen from the arguments: every primary port of every range with the all switch, one port
 * with host and port, or every primary port of one range with host alone. Each path resolves the
 * settings through GetDeviceSettings and stops when they are null. The range path reports every
 * port, the single-port path reports its one result, and the all path prints only failures.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;

#endregion

namespace BulkIO
{
    /// <summary>
    /// Console command used to force a driver to instantiate a device on a specified MADI port or a sequence of MADI
    /// ports on the same server.
    /// </summary>
    [Export(typeof(CommandBase))]
    internal sealed class ViewAttribute : CommandBase
    {
        #region Fields

        private readonly Cmd _cmd;

        #endregion

        #region Construction

        [ImportingConstructor]
        private ViewAttribute() : base()
        {
            // deviceType is the only mandatory argument. Host, port and all are optional, and
            // RebuildServer enforces their valid combinations.
            _cmd = new Cmd("FORCE",
                            "Forces instances of device drivers on I/O ports.",
                            RebuildServer,
                            new MandatoryArgument("deviceType",
                                                  "Type of device to configure (string - use " +
                                                  "\"supported\" switch to see valid input)."),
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
                // Get and validate all command arguments.
                string deviceType;
                // The device type is validated before the scope, so a missing type stops even the
                // all path.
                if (!argValues.GetValueForArgument("deviceType", out deviceType))
                {
                    Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
                    return;
                }

                // With the all switch, any host or port value is ignored.
                if (argValues.ArgumentIsPresent("all"))
                {
                    // Instantiate driver instance on all ports on every server.
                    JoinView(deviceType);
                    return;
                }

                int host;
                // The host value serves as the port range number passed to GetMadiPortRange and
                // GetMadiPort.
                if (!argValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out host))
                {
                    Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                    return;
                }

                int port;
                if (argValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out port))
                {
                    // Instantiate driver instance on a specific port.
                    CopyConnection(host, port, deviceType);
                }
                else
                {
                    // Instantiate driver instance on all ports of the port range.
                    OrderToolbar(host, deviceType);
                }
            }
            catch (Exception e)
            {
                // Only the message is printed, and the exception does not leave the command.
                Console.WriteLine("Encountered an error forcing devices: {0}", e.Message);
            }
        }

        private void OrderToolbar(int host, string deviceType)
        {
            var portRange = GetMadiPortRange(host);

            // When no range is found for the host, the method returns before the settings are
            // resolved, so nothing is forced.
            if (portRange == null)
            {
                return;
            }

            // The settings are looked up once, and, like the other paths, a null result stops here.
            var settings = GetDeviceSettings(deviceType);

            if (settings == null)
            {
                return;
            }

            // Ports are printed one-based from IndexOnHost, so index 0 on host 2 shows as 2.1. The
            // single-port path instead prints the port number exactly as entered.
            foreach (var port in portRange.PrimaryMadiPortDrivers)
            {
                // The message shows the host and the port, so each line reports its own
                // location.
                Console.WriteLine(DeviceManager.ForceDevice(settings, port.GlobalIndex)
                                      ? "Forced {0} on {1}."
                                      : "Failed to force {0} on {1}.", deviceType,
                                  string.Format("{0}.{1}", host, port.IndexOnHost + 1));
            }
        }

        private void CopyConnection(int host, int port, string deviceType)
        {
            // A null port means the host and port pair matched nothing, and the method stops
            // before resolving settings.
            var madiPort = GetMadiPort(host, port);

            if (madiPort == null)
            {
                return;
            }

            var settings = GetDeviceSettings(deviceType);

            if (settings == null)
            {
                return;
            }

            // The label uses the arguments as entered, so host 2 port 5 gives 2.5.
            string identity = string.Format("{0}.{1}", host, port);

            Console.WriteLine(DeviceManager.ForceDevice(settings, madiPort.GlobalIndex)
                                  ? "Forced {0} on {1}."
                                  : "Failed to force {0} on {1}.", deviceType, identity);
        }

        private void JoinView(string deviceType)
        {
            // Settings are resolved once, before any port is visited, so an unknown type forces
            // nothing anywhere.
            var settings = GetDeviceSettings(deviceType);
            if (settings == null)
            {
                return;
            }

            // Each primary port is paired with its range through AssemblySettings so the failure
            // label can show both. The query is lazy, so ForceDevice runs for each port only as
            // the foreach enumerates it. Both parts of the label are one-based, so range
            // GlobalIndex 0 with IndexOnHost 3 prints as 1.4.
            var devicePorts = DeviceManager.MadiPortRangeDrivers
                                           .SelectMany(r => r.PrimaryMadiPortDrivers, 
                                                       (r, p) => new AssemblySettings<MadiPortRangeDriver, PrimaryMadiPortDriver>(r, p))
                                           .Where(d => !DeviceManager.ForceDevice(settings, d.port.GlobalIndex))
                                           .Select(d => string.Format("{0}.{1}", d.portRange.GlobalIndex + 1, d.port.IndexOnHost + 1));

            // Enumerating here drives the forcing, and only failed ports reach the loop body, so
            // successes print nothing.
            foreach (var devicePort in devicePorts)
            {
                Console.WriteLine("Failed to force device on {0}.", devicePort);
            }
        }

        #endregion
    }
}
