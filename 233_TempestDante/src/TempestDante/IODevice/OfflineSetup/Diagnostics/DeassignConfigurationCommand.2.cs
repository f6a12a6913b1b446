/*
 * Provides the DEASSIGN shell command, which unmakes the assignment between an offline device
 * configuration and a device, chosen by a mandatory uid argument. BuildCmd describes the command
 * once, and Execute runs on each invocation. Execute hands the UID to the OfflineDevicesConfig
 * object that the base class imports and prints the outcome to the console.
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
    /// <summary>
    /// Shared creation means the container hands out a single instance, and the
    /// IOfflineSetupCommand export is what lets OfflineSetupCommandLevel collect this command into
    /// its level.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IOfflineSetupCommand))]
    internal sealed class DeassignConfigurationCommand : OfflineSetupCommandBase,
                                                         IOfflineSetupCommand
    {
        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DEASSIGN",
                           "Unmakes an existing assignment between an offline configuration and a device.",
                           Execute,
                           new MandatoryArgument(UidArgument,
                                                 "UID (int) of the offline device configuration at which an assignment is to be unmade."));
        }

        private void Execute(UserArgumentValues args)
        {
            int uid;

            // If the argument cannot be read as an int, Execute returns without printing anything
            // itself.
            if (!args.GetInt32ValueForArgument(UidArgument,
                                               out uid))
                return;

            // A UID outside 0..65535 is refused before the int-to-ushort cast, so it cannot wrap
            // and unassign the wrong configuration.
            if (uid < ushort.MinValue || uid > ushort.MaxValue || !OfflineDevicesConfig.DeassignConfiguration((ushort) uid))
            {
                // Both an out-of-range UID and a false result from DeassignConfiguration lead
                // here, and the message does not tell them apart.
                Console.WriteLine("Failed to unmake any assignment with UID {0}.",
                                  uid);
                return;
            }

            Console.WriteLine("Unmade assignment at {0}.",
                              uid);
        }
    }
}
