/*
 * Provides the REASSIGN diagnostic command, which moves an existing offline device configuration
 * onto a named Dante device. The handler resolves the device driver first, then the configuration
 * at the given UID, using the helpers in OfflineSetupCommandBase. Each helper prints its own
 * failure message. It then refuses the request if the device is already linked at some
 * configuration. Only after that does it ask the imported configuration source to replace the
 * link.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// An instance of this type is the command to be registered with the
    /// <see cref="ICmdInputMediator"/> to
    /// reassign link at an existing offline device configuration.
    /// </summary>
    [Export(typeof (IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ReassignCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        /// <summary>
        /// Constructs the command using composition.
        /// </summary>
        public ReassignCommand()
        {
        }

        #region IOfflineSetupCommand

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return
                new Cmd("REASSIGN", "Replaces the assignment at a given offline device configuration.", HandleCommand,
                    new MandatoryArgument(DeviceKeyword, "Name of the Dante device to be reassigned."),
                    new MandatoryArgument(UidKeyword,
                        "UID (int) of the offline device configuration at which an assignment is to be replaced."));
        }

        private void HandleCommand(UserArgumentValues argumentValues)
        {
            // The driver is resolved before the UID, so a bad device name is reported and stops
            // the command before the UID is looked at.
            var deviceDriver = ResolveDeviceDriver(argumentValues);
            if (deviceDriver == null)
                return;

            var offlineDeviceConfiguration = ResolveOfflineDeviceConfiguration(argumentValues);
            if (offlineDeviceConfiguration == null)
                return;

            // Any existing link blocks the change, including one at the target itself. For
            // example, a device already at UID 3, reassigned to UID 3, fails with "already
            // assigned at 3".
            var specifiesOfflineDevice = OfflineDevicesConfig.GetOfflineDeviceConfiguration(deviceDriver);
            if (specifiesOfflineDevice != null)
            {
                Console.WriteLine("Failed: specified device is already assigned at {0}.", specifiesOfflineDevice.Uid);
                return;
            }

            // This passes the UID of the resolved configuration, which has already passed the
            // ushort range check.
            if (!OfflineDevicesConfig.ReassignConfiguration(offlineDeviceConfiguration.Uid, deviceDriver))
            {
                Console.WriteLine("Failed to change link at offline device configuration {0}.",
                    offlineDeviceConfiguration.Uid);
                return;
            }

            Console.WriteLine("Configured device with offline device configuration {0}.",
                offlineDeviceConfiguration.Uid);
        }

        #endregion
    }
}
