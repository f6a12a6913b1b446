/*
 * Exposes deletion of an offline device configuration as a console command. BuildCmd produces a
 * "DELete" command with one mandatory UID argument, bound to Execute. Execute parses the UID as an
 * int, rejects anything outside 0..65535, and passes the narrowed value to the offline-device
 * configuration service, printing success or failure.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Diagnostics-ready wrapper to <see cref="IConfiguresOfflineDevices.DeleteConfiguration"/>.
    /// </summary>
    [Export(typeof(IOfflineSetupCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeleteConfigurationCommand : OfflineSetupCommandBase, IOfflineSetupCommand
    {
        private readonly IConfiguresOfflineDevices offlineDevicesConfig;

        [ImportingConstructor]
        private DeleteConfigurationCommand(IConfiguresOfflineDevices offlineDevicesConfig)
        {
            this.offlineDevicesConfig = offlineDevicesConfig;
        }

        CmdBase IOfflineSetupCommand.BuildCmd()
        {
            return new Cmd("DELete", "Deletes an existing device configuration (unmakes any link in the process).", Execute, new MandatoryArgument(uidName, "UID (int) of the configuration to be deleted."));
        }

        private void Execute(UserArgumentValues args)
        {
            int uid;
            // A missing or non-integer UID ends the command here without the service ever being
            // called.
            if (!args.GetInt32ValueForArgument(uidName, out uid))
                return;

            // The cast keeps only the low 16 bits, so values outside the UID range are turned away first.
            if (uid < ushort.MinValue || uid > ushort.MaxValue)
            {
                // Out-of-range input prints the same text as a failed delete, so the user sees one
                // failure message either way.
                Console.WriteLine($@"Failed to delete any device configuration with UID {uid}.");
                return;
            }
            if (!offlineDevicesConfig.DeleteConfiguration((ushort)uid))
                Console.WriteLine($@"Failed to delete any device configuration with UID {uid}.");
            else
                Console.WriteLine($@"Deleted device configuration with UID {uid}.");
        }
    }
}
