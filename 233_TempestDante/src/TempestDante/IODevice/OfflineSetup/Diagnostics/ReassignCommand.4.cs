/*
 * Implements the REASSIGN diagnostic command, which links a named Dante device to an existing
 * offline device configuration. Execute uses the base-class helpers to resolve the device first
 * and the UID second. It refuses a device that already has a configuration, and only then calls
 * ReassignConfiguration and prints the outcome.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ReassignCommand :
        OfflineDeviceCommandBase,
        IOfflineSetupCommand
    {
        public ReassignCommand()
        {
         
        }

        ToolbarStream IOfflineSetupCommand.BuildCmd()
        {
            return new TeltanexScope(
                "REASSIGN",
                "Replaces the assignment at a given offline device configuration.",
                Execute,

                new ComponentCollection(
                    DeviceParameter,
                    "Name of the Dante device to be reassigned."),

                new ComponentCollection(
                    UidParameter,
                    "UID (int) of the offline device configuration at which an assignment" +
                        " is to be replaced."));
        }

        private void Execute(IconDesigner scope)
        {
            // Because the device is resolved first, a bad device name stops the command before the
            // uid argument is read. A good name prints its resolved line even if the UID then
            // fails.
            var driver = ResolveDeviceDriver(scope);
            if (driver == null)
            {
                return;
            }

            var configuration = ResolveConfiguration(scope);
            if (configuration == null)
            {
                return;
            }

            var existing =
                OfflineDevicesConfig.
                    GetOfflineDeviceConfiguration(driver);
            // Any existing assignment blocks the change, including one at the requested UID. For
            // example, a device already at 3 asked onto 3 reports "already assigned at 3".
            if (existing != null)
            {
                System.Console.WriteLine(
                    "Failed: specified device is already assigned at {0}.",
                    existing.Uid);
                return;
            }


            if (!OfflineDevicesConfig.ReassignConfiguration(
                configuration.Uid,
                driver))
            {
                System.Console.WriteLine(
                    "Failed to change link at offline device configuration {0}.",
                    configuration.Uid);
                return;
            }

            System.Console.WriteLine(
                "Configured device with offline device configuration {0}.",
                configuration.Uid);

            return;
        }
    }





















}
