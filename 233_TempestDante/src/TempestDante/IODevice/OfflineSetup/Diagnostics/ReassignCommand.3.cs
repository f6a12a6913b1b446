/*
 * Moves an offline device configuration's assignment to a named Dante device. Execute resolves the
 * driver and then the configuration through the base class helpers, each of which prints its own
 * failure message and returns null. It then refuses a driver that is already assigned anywhere
 * before calling ReassignConfiguration. Each failed step prints one message and ends the command.
 */
using System.ComponentModel.Composition;
using System;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Provides a command to interact with Tempest Dante I/O device configurations when
    /// no devices are networked.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]    
    sealed class ReassignCommand :
        OfflineSetupCommandBase,
        IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            const string name = "REASSIGN";

            const string description =
                "Replaces the assignment at a given offline device configuration.";

            CmdArgsDelegate handler = Execute;

            var arguments = new Argument[2]
            {
                new MandatoryArgument(
                    OfflineSetupCommandBase.DeviceArgumentName,
                    "Name of the Dante device to be reassigned."),

                new MandatoryArgument(
                    OfflineSetupCommandBase.UidArgumentName,
                    "UID (int) of the offline device configuration at which an assignment is to be replaced.")
            };

            return new Cmd(
                name,
                description,
                handler,
                arguments);
        }

        void Execute(UserArgumentValues arguments)
        {
            // Resolve the arguments...

            var driver = this.ResolveDeviceDriver(arguments);

            // The driver is resolved before the UID, so when both arguments are bad only the
            // device failure is reported.
            if (driver == null)
                return;

            var offlineDevice = this.ResolveOfflineDevice(arguments);

            if (offlineDevice == null)
                return;

            // Verify that the specified device is not already assigned...

            var existingConfig = OfflineDevicesConfig.GetOfflineDeviceConfiguration(driver);

            // Any existing assignment blocks the command, including one at the very configuration
            // named by uid, so reassigning a device to the place it already holds is refused.
            if (existingConfig != null)
            {
                Console.WriteLine(
                    "Failed: specified device is already assigned at {0}.",
                    existingConfig.Uid);

                return;
            }

            // Make the assignment within the configuration:

            if (!OfflineDevicesConfig.ReassignConfiguration(offlineDevice.Uid, driver))
            {
                // A false return from ReassignConfiguration is reported with the configuration's
                // UID.
                Console.WriteLine(
                    "Failed to change link at offline device configuration {0}.",
                    offlineDevice.Uid);

                return;
            }

            Console.WriteLine(
                "Configured device with offline device configuration {0}.",
                offlineDevice.Uid);
        }
    }
}
