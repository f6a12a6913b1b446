/*
 * Implements the SHOW command, which prints either the supported device classifications, the
 * devices on one port, the devices on the main DSP core ports of one range, or every device driver
 * known to DeviceManager, as chosen by the arguments. Execute selects the source and collects it
 * into an array, and DisplayDevices prints a header and then one line per device, in short or
 * verbose form. Errors are caught and printed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;

namespace PRIRORA.BulkIO.Diagnostics
{
    /// <summary>
    /// Represents the command which enumerates the devices on all local DSP cores.
    /// </summary>
    [Export(typeof(CommandBase))]
    public sealed class ShowDevicesCommand: CommandBase
    {
        readonly Cmd cmd;

        [ImportingConstructor]
        ShowDevicesCommand()
        {
            cmd = new Cmd("SHOW", "Shows current devices on I/O ports; omit all arguments to see a summary of current devices.", new CmdArgsDelegate(Execute), new Argument[]
            {
                OptionalHostArgument,
                OptionalPortArgument,
                SwitchAllArgument,
                SwitchPendingArgument,
                SwitchVerboseArgument,
                SwitchSupportedArgument
            });
        }

        public override Cmd Cmd
        {
            get
            {
                return cmd;
            }
        }
        
        void Execute(UserArgumentValues argumentValues)
        {
            try
            {
                // The supported switch wins over every other argument.
                if (argumentValues.ArgumentIsPresent(SwitchSupportedArgument.Name))
                {
                    DisplaySupportedDevices();
                } 
                else 
                {
                    var verbose = argumentValues.ArgumentIsPresent(SwitchVerboseArgument.Name);
                    if (argumentValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out int host))
                    {
                        if (argumentValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out int port))
                        {
                            var madiPort = GetMadiPort(host, port);
                            // When the port lookup yields null, nothing is printed by this method.
                            if (madiPort != null)
                            {
                                // The pending switch is read only on this path, where it swaps the
                                // port's hosted devices for its conflicting devices.
                                DisplayDevices(argumentValues.ArgumentIsPresent(SwitchPendingArgument.Name) ? madiPort.DevicesHost.ConflictingDevices.AsEnumerable().ToArray() : madiPort.DevicesHost.HostedDevices.AsEnumerable().ToArray(), verbose);
                            }
                        }
                        else
                        {
                            var portRange = GetMadiPortRange(host);
                            if (portRange != null)
                            {
                                // OfType keeps only MainDspCorePrimaryMadiPortDriver ports, so
                                // other primary port drivers in the range contribute no devices.
                                DisplayDevices(portRange.PrimaryMadiPortDrivers.OfType<MainDspCorePrimaryMadiPortDriver>().SelectMany(madiPort => madiPort.DevicesHost.HostedDevices).ToArray(), verbose);
                            }
                        }
                    }
                    else
                    {
                        // With no host, the summary covers all device drivers and any port
                        // argument is ignored.
                        DisplayDevices(DeviceManager.AllDeviceDrivers.ToArray(), verbose);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error showing devices: {0}", ex.Message);
            }
        }

        static void DisplayDevices(ICollection<DeviceDriverBase> devices, bool verbose)
        {
            // ICollection is taken so the empty case can be checked by Count before any output,
            // and an empty array prints only the no-devices line.
            if (devices.Count == 0)
            {
                Console.WriteLine("No devices are configured.");
                return;
            }

            Console.WriteLine("The following devices are configured:");
            (verbose ? from deviceDriver in devices select deviceDriver.ToVerboseString() : from deviceDriver in devices select deviceDriver.ToString()).DisplayOnePerLine();
        }

        void DisplaySupportedDevices()
        {
            Console.WriteLine("Supported device types:");
            // Lists the classifications held by the DeviceFactoryRegistry singleton, one per line.
            DeviceFactoryRegistry.Instance.SupportedClassifications.DisplayOnePerLine();
        }
    }
}
