/*
 * Implements the diagnostic FORCE command, which creates an instance of a named device driver type
 * on I/O ports. Execute first requires the deviceType argument. It then sends control, as CLEAR
 * does, to the all, range or single-port path based on the "all" switch and the host and port
 * numbers. Each path looks up device settings for the type through GetDeviceSettings and stops if
 * they are null. It then calls DeviceManager.ForceDevice with those settings and each port's
 * GlobalIndex. The range and single-port paths print a line per port, while the all path prints
 * only failures, and exceptions are caught and printed in Execute.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO.Diagnostics.Commands
{
    [Export(typeof(CommandBase))]
    internal sealed class ForceDeviceCommand : CommandBase
    {
        /// <summary>
        /// Created once in the constructor and handed out through the Cmd property.
        /// </summary>
        private readonly Cmd cmd;

        /// <summary>
        /// Constructor
        /// </summary>
        [ImportingConstructor]
        private ForceDeviceCommand()
        {
            // The device type comes first as a mandatory argument, followed by the shared optional
            // host, optional port and "all" switch arguments.
            cmd = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", Execute,
                          new MandatoryArgument("deviceType",
                                                "Type of device to configure (string - use \"supported\" switch to see " +
                                                        "valid input)."), OptionalHostArgument, OptionalPortArgument, SwitchAllArgument);
        }

        #region CommandBase members

        public override Cmd Cmd { get { return cmd; } }

        #endregion

        private void Execute(UserArgumentValues argumentValues)
        {
            try
            {
                string supportedDeviceTypeName;
                // The device type is checked before the "all" switch, so even "all" needs a type.
                if(!argumentValues.GetValueForArgument("deviceType", out supportedDeviceTypeName))
                {
                    Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
                    return;
                }

                // "all" overrides any host or port numbers that are also given.
                if(argumentValues.ArgumentIsPresent("all"))
                {
                    ForceAll(supportedDeviceTypeName);
                    return;
                }

                int rangeNumber;
                // Without "all", a host number must parse as an integer or nothing is forced.
                if(!argumentValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out rangeNumber))
                {
                    Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                    return;
                }

                int portNumber;
                if(argumentValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
                    ForceSingle(rangeNumber, portNumber, supportedDeviceTypeName);
                else
                    ForceRange(rangeNumber, supportedDeviceTypeName);
            }
            catch(Exception e)
            {
                Console.WriteLine("Encountered an error forcing devices: {0}", e.Message);
            }
        }

        /// <summary>
        /// Forces the device type on every primary port of one range and prints success or failure
        /// for each port.
        /// </summary>
        private void ForceRange(int rangeNumber, string deviceType)
        {
            MadiPortRangeDriver range = GetMadiPortRange(rangeNumber);
            if(range == null)
                return;

            var deviceSettings = GetDeviceSettings(deviceType);
            if(deviceSettings == null)
                return;

            //order doesn't matter here
            foreach(PrimaryMadiPortDriver port in range.PrimaryMadiPortDrivers)
            {
                // Settings are looked up once and checked for null above, like the single and all
                // paths; the message shows the range number and the one-based port index.
                Console.WriteLine(
                    DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex)
                        ? "Forced {0} on {1}."
                        : "Failed to force {0} on {1}.", deviceType, $"{rangeNumber}.{port.IndexOnHost + 1}");
            }
        }

        /// <summary>
        /// Forces the device type on one port, labelled with the numbers as typed, such as "1.4".
        /// </summary>
        private void ForceSingle(int rangeNumber, int portNumber, string deviceType)
        {
            var port = GetMadiPort(rangeNumber, portNumber);
            if(port == null)
                return;

            // The port is resolved before the settings, so an unknown port stops the command
            // before any device type lookup.
            var deviceSettings = GetDeviceSettings(deviceType);
            if(deviceSettings == null)
                return;

            string name = ($"{rangeNumber}.{portNumber}");
            Console.WriteLine(
                DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex)
                    ? "Forced {0} on {1}."
                    : "Failed to force {0} on {1}.", deviceType, name);
        }

        /// <summary>
        /// Forces the device type on every primary port in every range, keeping the range with each
        /// port so failure labels can name both.
        /// </summary>
        private void ForceAll(string deviceType)
        {
            var deviceSettings = GetDeviceSettings(deviceType);
            if(deviceSettings == null)
                return;

            //order doesn't matter here
            var ports = DeviceManager.MadiPortRangeDrivers.SelectMany(p => p.PrimaryMadiPortDrivers,
                                                                      (r, p) => new
                                                                                {
                                                                                    PortRange = r, Port = p,
                                                                                });
            // ForceDevice runs inside the filter as the sequence is enumerated, so each port is
            // forced once and the loop sees only the failures.
            foreach(var port in ports.Where(p => !DeviceManager.ForceDevice(deviceSettings, p.Port.GlobalIndex)))
            {
                // Both indices are printed one-based, for example a range GlobalIndex of 0 and a
                // port IndexOnHost of 2 print "1.3".
                Console.WriteLine("Failed to force device on {0}.", string.Format("{0}.{1}", 
                                                                                  port.PortRange.GlobalIndex + 1, 
                                                                                  port.Port.IndexOnHost + 1));
            }
        }
    }
}
