/*
 * Links a device to an existing offline configuration in place of the link it held. Execute
 * resolves the device argument first and the UID second, each through a base helper that prints
 * its own failure. A bad device name is therefore reported before the UID is even looked at. The
 * request is then refused if the device already sits in any configuration, including the one at
 * the given UID. Only after that is ReassignConfiguration called.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;

    using System.ComponentModel.Composition;

    using Implementation;

    /// <summary>
    /// Command to replace the assignment at an offline device configuration.
    /// </summary>

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class ReassignCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        public ReassignCommand() { }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            var cmdBase = new Cmd("REASSIGN", "Replaces the assignment at a given offline device configuration.", Execute);
            cmdBase.AddArgument(
                new MandatoryArgument(DeviceUriArgs, "Name of the Dante device to be reassigned.")).AddArgument(
                new MandatoryArgument(IdArgs, "UID (int) of the offline device configuration at which an assignment is to be replaced."));

            return cmdBase;
        }

        private void Execute(UserArgumentValues args)
        {
            var driver = GetDriver(args);
            if (null == driver) return;

            // A UID outside 0 to 65535, or one with no configuration, stops here with the base
            // helper's message.
            var config = GetConfiguration(args);
            if (null == config) return;
            
            // This looks up by driver rather than by UID, so it finds where the device is assigned
            // now, whatever the target configuration is.
            var occupant = OfflineDevicesConfig.GetOfflineDeviceConfiguration(driver);
            if (occupant != null)
            {
                // Fail, we need to deassign the config at uid.
                Console.WriteLine("Failed: specified device is already assigned at {0}.", occupant.Uid);
                return;
            }

            // Now try and update assignment.
            if (!OfflineDevicesConfig.ReassignConfiguration(config.Uid, driver))
            {
                // The UID reported comes from the looked-up configuration rather than the raw
                // argument, so it is always one that passed the range and existence checks.
                Console.WriteLine("Failed to change link at offline device configuration {0}.", config.Uid);
                return;
            }

            Console.WriteLine("Configured device with offline device configuration {0}.", config.Uid);
        }
    }
}
