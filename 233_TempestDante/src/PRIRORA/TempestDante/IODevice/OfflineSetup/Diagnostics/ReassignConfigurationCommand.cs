/*
 * Adds a REASSIGN console command that links a named Dante device to an existing offline
 * configuration. It resolves the device first, then the UID, and refuses a device that is already
 * assigned anywhere before asking the service to replace the link.
 */
using PRIRORA.CmdInterp;
using System;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ReassignConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        public ReassignConfigurationCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("REASSIGN",
            "Replaces the assignment at a given offline device configuration.",
            Reassign,
            new MandatoryArgument(DeviceArgument, "Name of the Dante device to be reassigned."),
            new MandatoryArgument(UidArgument, "UID (int) of the offline device configuration at which an assignment is to be replaced."));
        }

        private void Reassign(UserArgumentValues args)
        {
            // The device is resolved first, so a bad device name stops the command before the UID
            // is read. Each helper prints its own failure line.
            var driver = GetDeviceDriver(args);
            if (driver == null) return;

            var configuration = GetConfiguration(args);
            if (configuration == null) return;

            var existing = OfflineDevicesConfig.GetOfflineDeviceConfiguration(driver);

            // This check also rejects a device that is already assigned at the target
            // configuration itself, because any existing assignment counts.
            if (existing != null)
            {
                Console.WriteLine("Failed: specified device is already assigned at {0}.", existing.Uid);
                return;
            }

            // ReassignConfiguration takes the UID from the resolved configuration, not the raw
            // user input.
            if (!OfflineDevicesConfig.ReassignConfiguration(configuration.Uid, driver))
                Console.WriteLine("Failed to change link at offline device configuration {0}.", configuration.Uid);
            else Console.WriteLine("Configured device with offline device configuration {0}.", configuration.Uid);
        }
    }
}
