/*
 * Console command REASSIGN, which points an existing offline configuration at a different Dante
 * device. Execute resolves the device argument first and then the uid argument. Each helper prints
 * its own failure and returns null, so execution stops at the first one that fails. It refuses a
 * device that is already assigned anywhere, then calls ReassignConfiguration and reports the
 * outcome.
 */
#region Using Directives

using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ReassignConfigurationCommand : OfflineConfigurationCommandBase, IOfflineSetupCommand
    {
        public ReassignConfigurationCommand()
        {
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("REASSIGN",
                           "Replaces the assignment at a given offline device configuration.",
                           Execute,
                           new MandatoryArgument(DeviceArg, "Name of the Dante device to be reassigned."),
                           new MandatoryArgument(UidArg, "UID (int) of the offline device configuration at which an assignment is to be replaced."));
        }

        /// <summary>
        /// Because the device is resolved first, a bad device name is reported even when the UID is
        /// also invalid, and the UID is never looked up in that case.
        /// </summary>
        private void Execute(UserArgumentValues args)
        {
            var deviceDriver = GetDeviceDriverFromArgs(args);
            if (deviceDriver == null)
                return;

            var configuration = GetConfigurationFromArgs(args);
            if (configuration == null)
                return;

            // This check applies to every configuration, including the target one. For example, if
            // the device is already linked at UID 3, reassigning it at 3 or at 5 both print
            // "already assigned at 3".
            ISpecifiesOfflineDevice existing = OfflineDevicesConfig.GetOfflineDeviceConfiguration(deviceDriver);
            if (existing != null)
            {
                System.Console.WriteLine("Failed: specified device is already assigned at {0}.", existing.Uid);
                return;
            }

            // Uses the Uid of the resolved configuration instead of reparsing the argument.
            if (!OfflineDevicesConfig.ReassignConfiguration(configuration.Uid, deviceDriver))
            {
                System.Console.WriteLine("Failed to change link at offline device configuration {0}.", configuration.Uid);
                return;
            }
            System.Console.WriteLine("Configured device with offline device configuration {0}.", configuration.Uid);
        }
    }
}
