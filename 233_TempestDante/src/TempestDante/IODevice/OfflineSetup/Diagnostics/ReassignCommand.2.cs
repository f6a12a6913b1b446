/*
 * Registers the REASSIGN command, which links a Dante device given by name to an existing offline
 * configuration given by uid. Execute resolves the driver first and the configuration second,
 * using the base-class helpers. It then refuses a device that is already assigned at any
 * configuration, and only after that asks OfflineDevicesConfig to replace the link and reports the
 * outcome.
 */
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using System;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class ReassignCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("REASSIGN", "Replaces the assignment at a given offline device configuration.", Execute,
            new MandatoryArgument(OfflineSetupCommandBase.DeviceArgument, "Name of the Dante device to be reassigned."),
            new MandatoryArgument(UidArgument, "UID (int) of the offline device configuration at which an assignment is to be replaced."));
        }

        private void Execute(UserArgumentValues args)
        {
            // The driver is resolved before the uid, so a bad device name is reported and the uid
            // is never looked up.
            var driver = GetDeviceDriver(args);
            if (driver == null)
            {
                return;
            }

            var offlineConfiguration = GetOfflineDevice(args);
            if (offlineConfiguration == null)
            {
                return;
            }

            // This lookup by driver also rejects a device that is already assigned at the target
            // uid itself.
            var configuration = OfflineDevicesConfig.GetOfflineDeviceConfiguration(driver);
            if (configuration != null)
            {
                Console.WriteLine("Failed: specified device is already assigned at {0}.", configuration.Uid);
                return;
            }

            // ReassignConfiguration can still refuse after both checks pass, so its result is
            // reported separately.
            if (!OfflineDevicesConfig.ReassignConfiguration(offlineConfiguration.Uid, driver))
            {
                Console.WriteLine("Failed to change link at offline device configuration {0}.", offlineConfiguration.Uid);
                return;
            }

            Console.WriteLine("Configured device with offline device configuration {0}.", offlineConfiguration.Uid);
        }
    }
}
