/*
 * Console command FORCE forces an instance of a named device driver type onto MADI ports: one
 * port, every primary port of one range, or every primary port of every range. The handler reads
 * the device type, then the "all" switch, then the host (range) and port numbers to choose the
 * scope. Each scope resolves device settings from the type string and calls the device manager's
 * ForceDevice with each port's global index, printing a result line. Any exception is caught and
 * reported on the console rather than propagated.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO.Diagnostics
{
    [Export(typeof(CommandBase))]
    sealed class AssemblyInvoker : CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor()]
        AssemblyInvoker()
        {
            // The argument list pairs a mandatory device type with inherited optional host, port
            // and switch arguments; HandleCommand tests for the switch by the literal name "all".
            this.cmd = new Cmd("FORCE", "Forces instances of device drivers on I/O ports.", new CmdArgsDelegate(this.HandleCommand), new Argument[]
            {
                new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input).", new object[0]),
                OptionalHostArgument,
                OptionalPortArgument,
                SwitchAllArgument
            });
        }

        public override Cmd Cmd
        {
            get
            {
                return cmd;
            }
        }

        void HandleCommand(UserArgumentValues values)
        {
            try
            {
                string text;
                if (!values.GetValueForArgument("deviceType", out text))
                {
                    Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
                }
                else
                {
                    // The "all" switch takes priority, and host and port values are not read when
                    // it is present.
                    if (values.ArgumentIsPresent("all"))
                    {
                        this.ForceAll(text);
                    }
                    else
                    {
                        int rangeNumber;
                        if (values.GetInt32ValueForArgument(OptionalHostArgument.Name, out rangeNumber))
                        {
                            int portNumber;
                            // A host without a port forces the whole range; a host with a port
                            // forces just that port.
                            if (values.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
                            {
                                this.ForcePort(rangeNumber, portNumber, text);
                            }
                            else
                            {
                                this.ForceRange(rangeNumber, text);
                            }
                        }
                        else
                        {
                            Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
                        }
                    }
                }
            }
            catch (Exception arg)
            {
                Console.WriteLine("Encountered an error forcing devices: {0}", arg.Message);
            }
        }

        void ForceRange(int rangeNumber, string deviceTypeString)
        {
            MadiPortRangeDriver madiPortRange = this.GetMadiPortRange(rangeNumber);
            // Device settings are looked up only once the range is found; if either lookup gives
            // null, this method prints nothing itself.
            DeviceSettings deviceSettings = madiPortRange != null ? this.GetDeviceSettings(deviceTypeString) : null;
            if (deviceSettings != null)
            {
                foreach (PrimaryMadiPortDriver primaryMadiPortDriver in madiPortRange.PrimaryMadiPortDrivers)
                {
                    // Labels read range.port with the port's host index shifted to one-based, so
                    // IndexOnHost 0 in range 2 prints "2.1".
                    Console.WriteLine(this.DeviceManager.ForceDevice(deviceSettings, primaryMadiPortDriver.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceTypeString, string.Format("{0}.{1}", rangeNumber, primaryMadiPortDriver.IndexOnHost + 1));
                }
            }
        }

        void ForcePort(int rangeNumber, int channel, string deviceTypeString)
        {
            MainDspCorePrimaryMadiPortDriver madiPort = this.GetMadiPort(rangeNumber, channel);
            if (madiPort != null)
            {
                DeviceSettings deviceSettings = this.GetDeviceSettings(deviceTypeString);
                if (deviceSettings != null)
                {
                    // Here the label uses the numbers exactly as the user typed them.
                    string arg = string.Format("{0}.{1}", rangeNumber, channel);
                    Console.WriteLine(this.DeviceManager.ForceDevice(deviceSettings, madiPort.GlobalIndex) ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceTypeString, arg);
                }
            }
        }

        void ForceAll(string deviceTypeString)
        {
            DeviceSettings deviceType = this.GetDeviceSettings(deviceTypeString);
            if (deviceType != null)
            {
                // Forcing happens inside the where clause, so each port is forced as the query is
                // enumerated and only failures reach the loop body. Both parts of the label are
                // one-based, so range GlobalIndex 0 with port IndexOnHost 3 prints "1.4".
                foreach (string arg in from range in this.DeviceManager.MadiPortRangeDrivers
                                       from port in range.PrimaryMadiPortDrivers
                                       select new TextFileSite<MadiPortRangeDriver, PrimaryMadiPortDriver>(range, port) into pair
                                       where !this.DeviceManager.ForceDevice(deviceType, pair.port.GlobalIndex)
                                       select string.Format("{0}.{1}", pair.portRange.GlobalIndex + 1, pair.port.IndexOnHost + 1))
                {
                    Console.WriteLine("Failed to force device on {0}.", arg);
                }
            }
        }
    }
}
