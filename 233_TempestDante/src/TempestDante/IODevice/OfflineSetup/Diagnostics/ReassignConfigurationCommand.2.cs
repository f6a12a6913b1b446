/*
 * Provides the REASSIGN command, which replaces the device linked at an existing offline
 * configuration. Execute resolves the device name to a driver and then the UID to a configuration,
 * both through the base-class helpers. It refuses the change if that driver already has a
 * configuration, and only then calls ReassignConfiguration. Each step prints its own failure and
 * stops the command.
 */
extern alias TempestDante_IODevice_OfflineSetup;

using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using TempestDante_IODevice_OfflineSetup::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class ReassignConfigurationCommand : OfflineSetupCommandBase,
                                                   IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("REASSIGN",
                           "Replaces the assignment at a given offline device configuration.",
                           Execute,
                           new MandatoryArgument(DeviceArgument,
                                                 "Name of the Dante device to be reassigned."),
                           new MandatoryArgument(UidArgument,
                                                 "UID (int) of the offline device configuration at which an assignment is to be replaced."));
        }

        private void Execute(UserArgumentValues args)
        {
            // The device is resolved before the UID, so a bad device name ends the command before
            // the configuration is looked up. The helper has already printed the reason.
            DanteDeviceDriver driver = GetDeviceDriver(args);

            if (driver == null)
                return;

            ISpecifiesOfflineDevice target = GetOfflineDevice(args);

            if (target == null)
                return;

            // This check finds any configuration already holding the driver, including the target
            // itself. So asking to reassign a device to the configuration it is already linked to
            // is also refused.
            ISpecifiesOfflineDevice existing = OfflineDevicesConfig.GetOfflineDeviceConfiguration(driver);

            if (existing != null)
            {
                Console.WriteLine("Failed: specified device is already assigned at {0}.",
                                  existing.Uid);
                return;
            }

            // Uses the Uid of the resolved target, so the value passed is one that
            // GetOfflineDeviceConfiguration accepted.
            if (!OfflineDevicesConfig.ReassignConfiguration(target.Uid,
                                                            driver))
            {
                Console.WriteLine("Failed to change link at offline device configuration {0}.",
                                  target.Uid);
                return;
            }

            Console.WriteLine("Configured device with offline device configuration {0}.",
                              target.Uid);
        }
    }
}
